/*
 * Compares doubles within a shared tolerance and converts lengths between feet, metres and
 * millimetres through the factor of 0.3048 metres per foot.
 */
using System;

namespace TaldaTor.Toolbox
{
    public static class DoubleUtils
    {
        /// <summary>
        /// One value is shared by every caller in the process, and only the setter is public. The
        /// test below is inclusive, so a difference exactly equal to Epsilon still counts as equal.
        /// </summary>
        public static double Epsilon { private get; set; } = 0.000000001;

        public static bool IsAlmostEqualTo(this double first, double second)
        {
            return Math.Abs(second - first) <= Epsilon;
        }

        private const double FT_TO_M_RATIO = 0.3048;

        public static double ConvertFtToM(double ft)
        {
            return ft * FT_TO_M_RATIO;
        }

        public static double ConvertMToFt(double m)
        {
            return m / FT_TO_M_RATIO;
        }

        public static double ConvertFtToMm(double ft)
        {
            // 10 ft becomes 3.048 m and then 3048 mm.
            return ConvertFtToM(ft) * 1000;
        }

        public static double ConvertMmToFt(double mm)
        {
            return ConvertMToFt(mm / 1000d);
        }
    }
}
