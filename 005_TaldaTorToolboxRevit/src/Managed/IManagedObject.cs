namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Marks a type as an object that can be retrieved from a managed container
    /// </summary>
    public interface IManagedObject {
        /// <remarks>
        /// Gets the name of assembly that contains target object
        /// </remarks>
        /// <returns>Target assembly name</returns>
        string GetTargetAssembly();

        /// <remarks>
        /// Gets the class name of target object
        /// </remarks>
        /// <returns>Target object class name</returns>
        string GetTargetName();
    }
}
