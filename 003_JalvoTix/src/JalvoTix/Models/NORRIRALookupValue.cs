using System;

namespace JalvoTix.Models {
    /// <summary>
    /// Parses "label#value". Text without '#' is used as both label and value.
    /// </summary>
    class NORRIRALookupValue {
        static readonly char seprartor = '#';
        public string Label { get; private set; }
        public string Value { get; private set; }
        public NORRIRALookupValue(string data) {
            // Only the first '#' splits, e.g. "a#b#c" gives label "a" and value "b#c".
            int sepratorIndex = data.IndexOf(seprartor);
            if(sepratorIndex < 0) {
                Label = data;
                Value = data;
                return;
            }
            Label = data.Substring(0, sepratorIndex);
            Value = data.Substring(sepratorIndex + 1);
        }

        public static string ExtractValue(string data) {
            int sepratorIndex = data.IndexOf(seprartor);
            if(sepratorIndex < 0)
                return data;
            return data.Substring(sepratorIndex + 1);
        }
    }
}
