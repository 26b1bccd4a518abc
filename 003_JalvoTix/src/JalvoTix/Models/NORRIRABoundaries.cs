/*
 * Parses a numeric range written as min-max: 10-20 gives Min 10 and Max 20, a single number 5
 * gives Min and Max 5, parts past the second are ignored, and parsing follows the current culture.
 */
using System;

namespace JalvoTix.Models {
    class NORRIRABoundaries {
        private static readonly char separator = '-';
        public double Min { get; private set; }
        public double Max { get; private set; }
        public NORRIRABoundaries(string data) {
            string[] parts = data.Split(separator);
            if(parts.Length == 0) {
                Min = 0;
                Max = Min;
                return;
            }
            if(parts.Length == 1) {
                Min = double.Parse(parts[0]);
                Max = Min;
                return;
            }
            Min = double.Parse(parts[0]);
            Max = double.Parse(parts[1]);
        }
        public bool IsMinEqualsMax() {
            // double.Epsilon is the smallest positive double, so this is in effect an exact
            // equality test.
            return Math.Abs(Min - Max) <= double.Epsilon;
        }
    }
}
