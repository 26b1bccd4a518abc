using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Comparer for <see cref="XYZ"/> type, based of its IsAlmostEqual
    /// </summary>
    public sealed class XYZEqualityComparer : IEqualityComparer<XYZ>
    {
        /// <summary>
        /// Static instance of <see cref="XYZEqualityComparer"/> type
        /// </summary>
        public static readonly XYZEqualityComparer Instance = new XYZEqualityComparer();

        private XYZEqualityComparer()
        {
        }

        public bool Equals(XYZ x, XYZ y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            // Uses Revit's tolerance, so equality here is not transitive across chains of near
            // points.
            return x.IsAlmostEqualTo(y);
        }

        public int GetHashCode(XYZ obj)
        {
            // Truncation to int lets points within tolerance share a hash, e.g. (0.1, 0, 0) gives
            // 2.9, hashing to 2.
            double x = 29 * obj.X + 31 * obj.Y + 37 * obj.Z;
            // Points straddling an integer boundary can still hash apart while comparing equal.
            return (int) x;
        }
    }
}
