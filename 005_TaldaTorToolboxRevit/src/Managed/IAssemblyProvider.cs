using System.Collections.Generic;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines a source of assemblies that are met with managed container
    /// </summary>
    public interface IAssemblyProvider {
        /// <summary>
        /// Provides a collection of assembly names
        /// </summary>
        /// <returns>Collection of assembly names</returns>
        IReadOnlyCollection<string> Provide();
    }
}
