using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Marks a type as container configurator
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ManagedContainerConfiguratorAttribute : Attribute {
    }
}
