using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Revit geometry utilities
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Gets non-instanced geometry faces of <paramref name="element"/>
        /// </summary>
        /// <param name="element">Target element</param>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null</exception>
        public static ICollection<Face> GetFaces(this Element element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // References are computed so that returned faces can be used for dimensioning or
            // selection.
            Options elementOptions = new Options { ComputeReferences = true };
            // Can return null for elements without geometry, which the overload below rejects.
            GeometryElement geometry = element.get_Geometry(elementOptions);

            return geometry.GetFaces();
        }

        /// <summary>
        /// Gets non-instanced geometry faces of <paramref name="geometry"/>
        /// </summary>
        /// <param name="geometry">Target element</param>
        /// <exception cref="ArgumentNullException"><paramref name="geometry"/> is null</exception>
        public static ICollection<Face> GetFaces(this GeometryElement geometry)
        {
            if (geometry == null)
            {
                throw new ArgumentNullException(nameof(geometry));
            }

            // Instance geometry is expanded first, then top-level objects added, and only solids
            // contribute faces; nested instances are not expanded.
            return
                geometry.OfType<GeometryInstance>().SelectMany(it => it.GetInstanceGeometry())
                    .Concat(geometry).OfType<Solid>().SelectMany(it => it.Faces.Cast<Face>())
                    .ToList();
        }
    }
}
