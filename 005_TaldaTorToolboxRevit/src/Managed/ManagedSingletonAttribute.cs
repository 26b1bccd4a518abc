using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Indicates that an object descriptor will generate an single-instance
    /// object but not a new one per each retrieval request
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ManagedSingletonAttribute : Attribute {
    }
}
