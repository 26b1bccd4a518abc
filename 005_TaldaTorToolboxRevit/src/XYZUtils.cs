using System;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Revit point utility class
    /// </summary>
    public static class XYZUtils
    {
        /// <summary>
        /// Creates a new point copying target data
        /// </summary>
        /// <param name="point">Target point</param>
        /// <exception cref="ArgumentNullException"><paramref name="point"/> is null</exception>
        public static XYZ Clone(this XYZ point)
        {
            if (point == null)
            {
                throw new ArgumentNullException(nameof(point));
            }

            // Returns a distinct object with the same coordinates.
            return new XYZ(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Creates a new point copying target data with overriden X coordinate
        /// </summary>
        /// <param name="point">Target point</param>
        /// <param name="x">Overriden X coordinate</param>
        /// <exception cref="ArgumentNullException"><paramref name="point"/> is null</exception>
        public static XYZ SetX(this XYZ point, double x)
        {
            if (point == null)
            {
                throw new ArgumentNullException(nameof(point));
            }

            // Returns a new point, because XYZ is immutable.
            return new XYZ(x, point.Y, point.Z);
        }

        /// <summary>
        /// Creates a new point copying target data with overriden Y coordinate
        /// </summary>
        /// <param name="point">Target point</param>
        /// <param name="y">Overriden Y coordinate</param>
        /// <exception cref="ArgumentNullException"><paramref name="point"/> is null</exception>
        public static XYZ SetY(this XYZ point, double y)
        {
            if (point == null)
            {
                throw new ArgumentNullException(nameof(point));
            }

            // Returns a new point, because XYZ is immutable.
            return new XYZ(point.X, y, point.Z);
        }

        /// <summary>
        /// Creates a new point copying target data with overriden Z coordinate
        /// </summary>
        /// <param name="point">Target point</param>
        /// <param name="z">Overriden Z coordinate</param>
        /// <exception cref="ArgumentNullException"><paramref name="point"/> is null</exception>
        public static XYZ SetZ(this XYZ point, double z)
        {
            if (point == null)
            {
                throw new ArgumentNullException(nameof(point));
            }

            // Returns a new point, because XYZ is immutable.
            return new XYZ(point.X, point.Y, z);
        }
    }
}
