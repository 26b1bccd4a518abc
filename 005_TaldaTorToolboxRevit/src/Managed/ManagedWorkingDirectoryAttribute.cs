using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Marks a string field (can hold any modifier) with this attribute in order to
    /// tell managed container to put managed assemblies container working directory to this field
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    [Obsolete("Use ManagedUtils.GetAssemblyDirectory() instead")]
    public class ManagedWorkingDirectoryAttribute : Attribute {
    }
}
