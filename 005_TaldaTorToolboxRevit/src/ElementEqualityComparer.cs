using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Equality comparer for elements, compares underlying ids
    /// </summary>
    public sealed class ElementEqualityComparer : IEqualityComparer<Element>
    {
        /// <summary>
        /// Static instance of this comparer
        /// </summary>
        public static readonly ElementEqualityComparer Instance = new ElementEqualityComparer();

        private ElementEqualityComparer()
        {
        }

        public bool Equals(Element x, Element y)
        {
            // Two nulls compare equal; one null against an element never does.
            if (x == null || y == null)
            {
                return x == y;
            }

            // Identity is the element id only, so two wrappers of the same model element match.
            return x.Id == y.Id;
        }

        public int GetHashCode(Element obj)
        {
            // Throws on null, unlike Equals.
            return obj.Id.GetHashCode();
        }
    }
}
