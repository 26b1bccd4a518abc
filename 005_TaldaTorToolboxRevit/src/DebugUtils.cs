using System;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Debugging tools utilities
    /// </summary>
    public static class DebugUtils
    {
        /// <summary>
        /// Draws a line of two points
        /// </summary>
        /// <param name="document">Target document</param>
        /// <param name="start">Line start</param>
        /// <param name="end">Line end</param>
        /// <exception cref="ArgumentNullException">Any of the parameters are null</exception>
        public static Line DrawLine(Document document, XYZ start, XYZ end)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (start == null)
            {
                throw new ArgumentNullException(nameof(start));
            }

            if (end == null)
            {
                throw new ArgumentNullException(nameof(end));
            }

            Line line = Line.CreateBound(start, end);
            DrawLine(document, line);
            return line;
        }

        /// <summary>
        /// Draws a line
        /// </summary>
        /// <param name="document">Target document</param>
        /// <param name="line">Target line</param>
        /// <exception cref="ArgumentNullException">Any of the parameters are null</exception>
        /// <exception cref="ArgumentException"><paramref name="line"/> is not bound</exception>
        public static void DrawLine(Document document, Line line)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            if (!line.IsBound)
            {
                throw new ArgumentException("Line must be bound to be drawn");
            }

            XYZ direction = line.Direction;
            XYZ normal;

            // A horizontal line gets a vertical plane, using a normal perpendicular to the
            // direction in XY.
            if (DoubleUtils.IsAlmostEqualTo(direction.Z, 0))
            {
                // For direction (1, 0, 0) the normal is (0, -1, 0), which contains the line.
                normal = new XYZ(direction.Y, -direction.X, 0);
            }
            else
            {
                // For a non-horizontal line, (Z, 0, -X) is perpendicular to the direction, so the
                // plane still contains the line.
                normal = new XYZ(direction.Z, 0, -direction.X);
            }

            Plane plane = Plane.CreateByNormalAndOrigin(normal, line.GetStart());
            // Creates a sketch plane per call, so an open transaction is required and planes
            // accumulate.
            SketchPlane sp = SketchPlane.Create(document, plane);

            // Drawn as a model curve, which persists in the document.
            document.Create.NewModelCurve(line, sp);
        }
    }
}
