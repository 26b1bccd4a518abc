namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines a strategy that detects changes of managed assemblies
    /// </summary>
    internal interface IAssemblyChangeChecker {
        /// <summary>
        /// Reports whether the file at this path has changed since the data last stored for it.
        /// </summary>
        bool CheckAssemblyChanged(string path);

        /// <summary>
        /// Stores the current state of the file at this path for later comparisons.
        /// </summary>
        void UpdateData(string path);
    }
}
