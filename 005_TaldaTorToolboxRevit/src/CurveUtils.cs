using System;

using Autodesk.Revit.DB;

namespace TaldaTor.Toolbox.Revit
{
    /// <summary>
    /// Utility class for <see cref="Curve"/>
    /// </summary>
    public static class CurveUtils
    {
        /// <summary>
        /// Gets the start point of db curve curve
        /// </summary>
        /// <param name="curve">Target curve instance</param>
        /// <returns>Start point of curve</returns>
        /// <exception cref="ArgumentNullException"><paramref name="curve"/> is null</exception>
        public static XYZ GetStart(this Curve curve)
        {
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            // Parameter 0 is the curve's first end point.
            return curve.GetEndPoint(0);
        }

        /// <summary>
        /// Gets the end point of curve curve
        /// </summary>
        /// <param name="curve">Target curve instance</param>
        /// <returns>End point of curve</returns>
        /// <exception cref="ArgumentNullException"><paramref name="curve"/> is null</exception>
        public static XYZ GetEnd(this Curve curve)
        {
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            // Parameter 1 is the curve's second end point.
            return curve.GetEndPoint(1);
        }

        /// <summary>
        /// Gets both end points of curve curve.
        /// </summary>
        /// <param name="curve">Target curve instance</param>
        /// <param name="start">Output variable of curve start</param>
        /// <param name="end">Output variable of curve end</param>
        /// <exception cref="ArgumentNullException"><paramref name="curve"/> is null</exception>
        public static void GetBothEnds(this Curve curve, out XYZ start, out XYZ end)
        {
            // Checked here so the error names this method's argument.
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            // Unbound curves have no end points; Revit throws for those.
            start = curve.GetStart();
            end = curve.GetEnd();
        }
    }
}
