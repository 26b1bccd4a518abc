using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines proxy type used to call into external code
    /// </summary>
    public abstract class ManagedCommandProxy : IManagedObject, Autodesk.Revit.UI.IExternalCommand {
        /// <remarks>
        /// Provides the external command to execute
        /// </remarks>
        /// <returns>Path to the target assembly</returns>
        public abstract string GetTargetAssembly();

        /// <remarks>
        /// Provides the external command to execute
        /// </remarks>
        /// <returns>Name of the target class</returns>
        public abstract string GetTargetName();

        /// <summary>
        /// Executes an external command
        /// </summary>
        /// <param name="commandData">Command execution environment</param>
        /// <param name="message">Represents a message displayed in the case of failure</param>
        /// <param name="elements">Represents elements to be highlighted on failure</param>
        /// <returns>Command execution status</returns>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message,
            ElementSet elements) => ContainerOrchestrator.GetInstance()
            .GetContainer(GetType().Assembly).WithContext(true, it => it.GetInstance<Autodesk.Revit.UI.IExternalCommand>(GetType()))
            .Execute(commandData, ref message, elements);
    }
}
