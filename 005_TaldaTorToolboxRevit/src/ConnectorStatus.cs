using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit {
    /// <summary>
    /// Defines possible types of filtering outer <see cref="Connector"/> by the return of <see cref="Connector.IsConnected"/>
    /// </summary>
    public enum ConnectorStatus {
        /// <summary>
        /// No filtering
        /// </summary>
        Any,
        /// <summary>
        /// Filter only disconnected connectors (<see cref="Connector.IsConnected"/> returns false)
        /// </summary>
        Open,
        /// <summary>
        /// Filter only connected connectors (<see cref="Connector.IsConnected"/> returns true)
        /// </summary>
        Closed
    }
}
