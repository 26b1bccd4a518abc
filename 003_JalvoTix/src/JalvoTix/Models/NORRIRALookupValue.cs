/*
 * Splits a lookup entry of the form label#value at its first '#': DN 15#15 gives Label DN 15 and
 * Value 15, a#b#c gives Label a and Value b#c, and text without '#' serves as both label and
 * value.
 */
using System;

namespace JalvoTix.Models {
    class NORRIRALookupValue {
        static readonly char separator = '#';
        public string Label { get; private set; }
        public string Value { get; private set; }
        public NORRIRALookupValue(string data) {
            int separatorIndex = data.IndexOf(separator);
            if(separatorIndex < 0) {
                Label = data;
                Value = data;
                return;
            }
            Label = data.Substring(0, separatorIndex);
            Value = data.Substring(separatorIndex + 1);
        }

        /// <summary>
        /// Returns the same Value the constructor would set, which the dependency classes use as
        /// keys.
        /// </summary>
        public static string ExtractValue(string data) {
            int separatorIndex = data.IndexOf(separator);
            if(separatorIndex < 0)
                return data;
            return data.Substring(separatorIndex + 1);
        }
    }
}
