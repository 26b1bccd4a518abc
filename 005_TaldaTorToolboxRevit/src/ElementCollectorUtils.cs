using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Element collector utilities
    /// </summary>
    public static class ElementCollectorUtils
    {
        /// <summary>
        /// Select all elements of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">Child type of <see cref="Element"/></typeparam>
        /// <param name="collector">Target element collector</param>
        /// <exception cref="ArgumentNullException"><paramref name="collector"/> is null</exception>
        public static FilteredElementCollector OfClass<T>(this FilteredElementCollector collector) where T: Element
        {
            if (collector == null)
            {
                throw new ArgumentNullException(nameof(collector));
            }

            // Generic overload mapping the type argument to the Type-based filter.
            return collector.OfClass(typeof(T));
        }

        /// <summary>
        /// Filters all elements of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">Child type of <see cref="Element"/></typeparam>
        /// <param name="collector">Target element collector</param>
        /// <exception cref="ArgumentNullException"><paramref name="collector"/> is null</exception>
        public static IEnumerable<T> Typed<T>(this FilteredElementCollector collector) where T: Element
        {
            if (collector == null)
            {
                throw new ArgumentNullException(nameof(collector));
            }

            // Safe to cast because the class filter has already narrowed the collection to T.
            return collector.OfClass<T>().Cast<T>();
        }
    }
}
