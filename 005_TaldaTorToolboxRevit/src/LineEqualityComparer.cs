using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Comparer for <see cref="Line"/> type, based of its start and end points
    /// </summary>
    public sealed class LineEqualityComparer : IEqualityComparer<Line>
    {
        /// <summary>
        /// Static instance for directional lines
        /// </summary>
        public static readonly LineEqualityComparer Directional = new LineEqualityComparer(true);

        /// <summary>
        /// Static instance for non-directional lines
        /// </summary>
        public static readonly LineEqualityComparer NonDirectional = new LineEqualityComparer(false);

        /// <summary>
        /// True means start and end must match in order; false also accepts reversed lines.
        /// </summary>
        private bool directional;

        private LineEqualityComparer(bool directional)
        {
            this.directional = directional;
        }

        public bool Equals(Line x, Line y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            // A bound line never equals an unbound one.
            if (x.IsBound != y.IsBound)
            {
                return false;
            }

            XYZEqualityComparer comparer = XYZEqualityComparer.Instance;

            // An unbound line has no end points, so its origin stands for the start.
            XYZ xStart = x.IsBound ? x.GetStart() : x.Origin;

            if (!x.IsBound)
            {
                // Unbound lines match when x's origin lies on y and the directions agree, or are
                // opposite for non-directional comparison.
                return DoubleUtils.IsAlmostEqualTo(y.Project(xStart).Distance, 0) &&
                    (comparer.Equals(x.Direction, y.Direction) ||
                    (!directional && comparer.Equals(-x.Direction, y.Direction)));
            }

            XYZ xEnd = x.GetEnd();

            XYZ yStart, yEnd;
            y.GetBothEnds(out yStart, out yEnd);

            // The second clause accepts swapped ends only when direction is ignored.
            return (comparer.Equals(xStart, yStart) && comparer.Equals(xEnd, yEnd)) ||
                (!directional && comparer.Equals(xStart, yEnd) && comparer.Equals(yStart, xEnd));
        }

        public int GetHashCode(Line obj)
        {
            double hash;

            if (obj.IsBound)
            {
                hash = XYZEqualityComparer.Instance.GetHashCode(obj.GetStart());
                // Only the directional hash weights start apart from end; the non-directional sum
                // stays equal for reversed lines.
                if (directional)
                {
                    hash *= 41;
                }
                hash += XYZEqualityComparer.Instance.GetHashCode(obj.GetEnd());
            }
            else
            {
                // Directions within tolerance, or opposite ones, can lie on both sides of any step of
                // a finer hash, so all unbound lines share one hash, like points.
                hash = 0;
            }

            return (int) hash;
        }
    }
}
