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
            // Points within tolerance of each other can lie on both sides of any step of a finer
            // hash, so all points share one hash and Equals decides.
            return 0;
        }
    }
}
