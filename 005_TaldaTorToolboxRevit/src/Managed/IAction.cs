namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines the action call strategy provided by the holder of called method
    /// </summary>
    public interface IAction {
        /// <summary>
        /// Calls the action
        /// </summary>
        /// <param name="args">Arguments of the call</param>
        void Invoke(params object[] args);
    }

    /// <summary>
    /// Defines the action call strategy provided by the holder of called method
    /// </summary>
    public interface IAction<in T1> {
        /// <summary>
        /// Calls the action
        /// </summary>
        /// <param name="arg1">First argument of the call</param>
        void Invoke(T1 arg1);
    }

    /// <summary>
    /// Defines the action call strategy provided by the holder of called method
    /// </summary>
    public interface IAction<in T1, in T2> {
        /// <summary>
        /// Calls the action
        /// </summary>
        /// <param name="arg1">First argument of the call</param>
        /// <param name="arg2">Second argument of the call</param>
        void Invoke(T1 arg1, T2 arg2);
    }

    /// <summary>
    /// Defines the action call strategy provided by the holder of called method
    /// </summary>
    public interface IAction<in T1, in T2, in T3> {
        /// <summary>
        /// Calls the action
        /// </summary>
        /// <param name="arg1">First argument of the call</param>
        /// <param name="arg2">Second argument of the call</param>
        /// <param name="arg3">Third argument of the call</param>
        void Invoke(T1 arg1, T2 arg2, T3 arg3);
    }
}
