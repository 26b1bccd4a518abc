using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Represents some exception that was thrown by the managed container or code
    /// </summary>
    public class ManagedException : Exception {
        /// <summary>
        /// Constructs new exception instance
        /// </summary>
        public ManagedException() { }

        /// <summary>
        /// Constructs new exception instance
        /// </summary>
        /// <param name="message">Message that explains exception cause</param>
        public ManagedException(string message) : base(message) { }

        /// <summary>
        /// Constructs new exception instance
        /// </summary>
        /// <param name="message">Message that explains exception cause</param>
        /// <param name="innerException">Internal exception cause original exception</param>
        public ManagedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
