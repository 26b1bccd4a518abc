using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Connector (Revit MEP) utility class
    /// </summary>
    public static class ConnectorUtils
    {
        /// <summary>
        /// Returns a list of physical connectors of element with their status
        /// </summary>
        /// <param name="element">Target element</param>
        /// <param name="status">Desired connector status</param>
        /// <exception cref="InvalidOperationException">No connectors found</exception>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        /// <returns>List of connectors of <paramref name="element"/> with status of <paramref name="status"/></returns>
        public static ICollection<Connector> GetConnectors(this Element element, ConnectorStatus status = ConnectorStatus.Any)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            ConnectorManager manager;

            // Only MEP curves and family instances with an MEP model expose a connector manager;
            // anything else throws.
            switch (element)
            {
                case MEPCurve curve:
                    manager = curve.ConnectorManager;
                    break;

                case FamilyInstance family when family.MEPModel != null:
                    manager = family.MEPModel.ConnectorManager;
                    break;

                default:
                    throw new InvalidOperationException($"Can't get connectors for {element.GetType()}");
            }

            IEnumerable<Connector> connectors = manager.Connectors.Cast<Connector>();

            // Any falls through both cases and keeps every connector.
            switch (status)
            {
                case ConnectorStatus.Open:
                    connectors = connectors.Where(it => !it.IsConnected);
                    break;

                case ConnectorStatus.Closed:
                    connectors = connectors.Where(it => it.IsConnected);
                    break;
            }

            // Materialised so the caller gets a snapshot rather than a lazy query over the
            // manager.
            return connectors.ToList();
        }

        /// <summary>
        /// Returns a list of logical connectors of element with their status
        /// </summary>
        /// <param name="element">Target element</param>
        /// <param name="status">Desired connector status</param>
        /// <exception cref="InvalidOperationException">No connectors found</exception>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        /// <returns>List of connectors of <paramref name="element"/> with status of <paramref name="status"/></returns>
        public static ICollection<Connector> GetLogicalConnectors(this Element element, ConnectorStatus status = ConnectorStatus.Any)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Logical connectors are whatever is not End, Curve or Physical.
            return element.GetConnectors(status).Where(it =>
                !PHYSICAL_CONNECTOR_TYPES.Contains(it.ConnectorType)).ToList();
        }

        /// <summary>
        /// Returns a list of physical connectors of element with their status
        /// </summary>
        /// <param name="element">Target element</param>
        /// <param name="status">Desired connector status</param>
        /// <exception cref="InvalidOperationException">No connectors found</exception>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        /// <returns>List of connectors of <paramref name="element"/> with status of <paramref name="status"/></returns>
        public static ICollection<Connector> GetPhysicalConnectors(this Element element, ConnectorStatus status = ConnectorStatus.Any)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.GetConnectors(status).Where(it =>
                PHYSICAL_CONNECTOR_TYPES.Contains(it.ConnectorType)).ToList();
        }

        /// <summary>
        /// Returns a list of elements connected to <paramref name="element"/>
        /// </summary>
        /// <param name="element">Target element object</param>
        /// <returns>List of connected elements</returns>
        public static ICollection<Element> GetConnectedElements(this Element element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            IEnumerable<Element> connected;

            switch (element)
            {
                // Walls have no connectors, so neighbours come from the joins at both ends of the
                // location curve; a wall without a location curve throws here.
                case Wall wall:
                    LocationCurve locationCurve = wall.Location as LocationCurve;
                    var list = new List<Element>();
                    list.AddRange(locationCurve.get_ElementsAtJoin(0).Cast<Element>());
                    list.AddRange(locationCurve.get_ElementsAtJoin(1).Cast<Element>());

                    connected = list;
                    break;

                default:
                    // Only connected physical connectors are walked; AllRefs includes the
                    // element's own connectors, hence the filter below.
                    connected = element.GetPhysicalConnectors(ConnectorStatus.Closed)
                        .SelectMany(it => it.AllRefs.Cast<Connector>())
                        .Select(it => it.Owner);

                    break;
            }

            // Drops the element itself and duplicates reached through several connectors.
            return connected.Where(it => it.Id != element.Id).Distinct(ElementEqualityComparer.Instance).ToList();
        }

        /// <summary>
        /// Finds nearest connector from a list
        /// </summary>
        /// <param name="connectors">Target connectors</param>
        /// <param name="origin">Origin point</param>
        /// <exception cref="ArgumentNullException">One of the arguments are null</exception>
        /// <exception cref="InvalidOperationException"><paramref name="connectors"/> is empty</exception>
        /// <returns>Nearest connector of <paramref name="connectors"/> to <paramref name="origin"/></returns>
        public static Connector FindNearestConnector(this IEnumerable<Connector> connectors, XYZ origin)
        {
            if (connectors == null)
            {
                throw new ArgumentNullException(nameof(connectors));
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            // Throws on an empty sequence; ties keep the first in input order.
            return connectors.OrderBy(it => it.Origin.DistanceTo(origin)).First();
        }

        /// <summary>
        /// Same as FindNearestConnector, but returns null for an empty sequence instead of
        /// throwing.
        /// </summary>
        public static Connector FindNearestConnectorOrNull(this IEnumerable<Connector> connectors, XYZ origin)
        {
            if (connectors == null)
            {
                throw new ArgumentNullException(nameof(connectors));
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            return connectors.OrderBy(it => it.Origin.DistanceTo(origin)).FirstOrDefault();
        }

        /// <summary>
        /// Connector types counted as physical; every other type is treated as logical.
        /// </summary>
        private static readonly IReadOnlyCollection<ConnectorType> PHYSICAL_CONNECTOR_TYPES =
            new List<ConnectorType> { ConnectorType.End, ConnectorType.Curve, ConnectorType.Physical };
    }
}
