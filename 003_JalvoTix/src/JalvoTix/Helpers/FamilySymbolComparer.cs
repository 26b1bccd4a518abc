/*
 * Orders catalog symbols for display: labels found in a fixed rank table go first, by rank, and
 * all others follow by Id.
 */
using JalvoTix.Models;
using System.Collections.Generic;

namespace JalvoTix.Helpers {

    class FamilySymbolComparer : IComparer<NORRIRAFamilySymbol> {
        /// <summary>
        /// Keys must equal Label exactly, including inch marks and spaces. The ranks form three
        /// groups, 1 to 9, 21 to 25 and 41 to 51, so each group stays together; for example 1/2"
        /// (1) comes before 1" (3), and 1" before 1*1/4" (4).
        /// </summary>
        static Dictionary<string, int> orders = new Dictionary<string, int> {
            { "1\"", 3 },
            { "1/2\"", 1 },
            { "3/4\"", 2 },
            { "1*1/2\"", 5 },
            { "1*1/4\"", 4 },
            { "2\"", 6 },
            { "2*1/2\"", 7 },
            { "3\"", 8 },
            { "4\"", 9 },

            { "1/2\" 1.5 bar", 21 },
            { "1/2\" 2 bar", 22 },
            { "1/2\" 2.5 bar", 23 },
            { "1/2\" 3 bar", 24 },
            { "1/2\" 6 bar", 25 },

            { "2", 41 },
            { "3", 42 },
            { "4", 43 },
            { "5", 44 },
            { "6", 45 },
            { "7", 46 },
            { "8", 47 },
            { "9", 48 },
            { "10", 49 },
            { "11", 50 },
            { "12", 51 }
        };

        public int Compare(NORRIRAFamilySymbol x, NORRIRAFamilySymbol y) {
            int xOrder, yOrder;
            bool xRanked = orders.TryGetValue(x.Label, out xOrder), yRanked = orders.TryGetValue(y.Label, out yOrder);
            // Ranks are used only when both labels have one. A ranked label goes before an unranked
            // one, and two unranked labels are compared by Id.
            if(xRanked && yRanked)
                return xOrder.CompareTo(yOrder);
            if(xRanked != yRanked)
                return xRanked ? -1 : 1;
            // Example: two unranked labels with Ids 7 and 3 put Id 3 first.
            return x.Id.CompareTo(y.Id);
        }
    }
}
