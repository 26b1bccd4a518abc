namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines the function call strategy provided by the holder of called method
    /// </summary>
    public interface IFunc<out TOut> {
        /// <summary>
        /// Calls the function
        /// </summary>
        /// <param name="args">Arguments of the call</param>
        /// <returns>Result of the call</returns>
        TOut Invoke(params object[] args);
    }

    /// <summary>
    /// Defines the function call strategy provided by the holder of called method
    /// </summary>
    public interface IFunc<in T1, out TOut> {
        /// <summary>
        /// Calls the function
        /// </summary>
        /// <param name="arg1">First argument of the call</param>
        /// <returns>Result of the call</returns>
        TOut Invoke(T1 arg1);
    }

    /// <summary>
    /// Defines the function call strategy provided by the holder of called method
    /// </summary>
    public interface IFunc<in T1, in T2, out TOut> {
        /// <summary>
        /// Calls the function
        /// </summary>
        /// <param name="arg1">First argument of the call</param>
        /// <param name="arg2">Second argument of the call</param>
        /// <returns>Result of the call</returns>
        TOut Invoke(T1 arg1, T2 arg2);
    }

    /// <summary>
    /// Defines the function call strategy provided by the holder of called method
    /// </summary>
    public interface IFunc<in T1, in T2, in T3, out TOut> {
        /// <summary>
        /// Calls the function
        /// </summary>
        /// <param name="arg1">First argument of the call</param>
        /// <param name="arg2">Second argument of the call</param>
        /// <param name="arg3">Third argument of the call</param>
        /// <returns>Result of the call</returns>
        TOut Invoke(T1 arg1, T2 arg2, T3 arg3);
    }
}
