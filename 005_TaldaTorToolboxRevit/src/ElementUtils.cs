using System;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Utility class for elements
    /// </summary>
    public static class ElementUtils
    {
        /// <summary>
        /// Attempts to cast element location as <see cref="LocationPoint"/> and get its point
        /// </summary>
        /// <param name="element">Target element</param>
        /// <returns>Point of element</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        public static XYZ AsPoint(this Element element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Throws InvalidCastException when the location is not a point, or
            // NullReferenceException when the element has none.
            return ((LocationPoint) element.Location).Point;
        }

        /// <summary>
        /// Attempts to cast element's location as <see cref="Line"/> and get its value
        /// </summary>
        /// <param name="element">Target element</param>
        /// <returns>Line of element</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        public static Line AsLine(this Element element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Both casts throw for non-curve locations or arcs; only straight line locations
            // succeed.
            return (Line) ((LocationCurve) element.Location).Curve;
        }

        /// <summary>
        /// Checks if Revit element has a specified built-in category
        /// </summary>
        /// <param name="element">Target element</param>
        /// <param name="category">Built-in category</param>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        /// <exception cref="NullReferenceException"><paramref name="element"/>'s category is null</exception>
        public static bool IsOfCategory(this Element element, BuiltInCategory category)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Elements without a category throw NullReferenceException; built-in category ids are
            // the enum's integer values.
            return element.Category.Id.IntegerValue == (int)category;
        }
    }
}
