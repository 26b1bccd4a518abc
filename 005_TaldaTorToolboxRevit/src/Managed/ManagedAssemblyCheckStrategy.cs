namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines the ways to detect changes of managed assemblies
    /// </summary>
    public enum ManagedAssemblyCheckStrategy {
        /// <summary>
        /// Assembly is treated as changed when its modification time differs
        /// </summary>
        ByModificationTime = 0,
        /// <summary>
        /// Assembly is treated as changed when its hash differs
        /// </summary>
        ByHash = 1
    }
}
