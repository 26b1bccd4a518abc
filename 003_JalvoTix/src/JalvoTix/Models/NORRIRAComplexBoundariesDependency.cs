/*
 * Keeps a parameter's numeric range in step with a pair of source parameters. The records are read
 * once into a table keyed by both source values. Each Value change on either source looks up that
 * pair and assigns the matching NORRIRABoundaries to the dependent parameter, whose setter may
 * then reset its value to fit.
 */
using System.Collections.Generic;

namespace JalvoTix.Models {
    class NORRIRAComplexBoundariesDependency {
        NORRIRAParameter sourceParameter1;
        NORRIRAParameter sourceParameter2;
        NORRIRAParameter dependentParameter;
        /// <summary>
        /// Keyed by GetKey over the two source values as ExtractValue returns them, so the keys
        /// match the Value strings the source parameters hold.
        /// </summary>
        Dictionary<string, NORRIRABoundaries> values = new Dictionary<string, NORRIRABoundaries>();
        public NORRIRAComplexBoundariesDependency(NORRIRAParameter sourceParameter1, NORRIRAParameter sourceParameter2, NORRIRAParameter dependentParameter, List<(string sourceValue1, string sourceValue2, string dependentValue)> allRecords) {
            this.sourceParameter1 = sourceParameter1;
            this.sourceParameter2 = sourceParameter2;
            this.dependentParameter = dependentParameter;
            FillValues(allRecords);
            SubscribeOnChanges(sourceParameter1, sourceParameter2);
        }

        private void SubscribeOnChanges(NORRIRAParameter sourceParameter1, NORRIRAParameter sourceParameter2) {
            sourceParameter1.PropertyChanged += (s, e) => {
                if(e.PropertyName != "Value")
                    return;
                UpdateDependedParameter();
            };
            sourceParameter2.PropertyChanged += (s, e) => {
                if(e.PropertyName != "Value")
                    return;
                UpdateDependedParameter();
            };
        }

        private void UpdateDependedParameter() {
            // The dependent's lookup list is emptied first; it may be null, hence the conditional
            // call. When either source is null, the range is left as it was.
            dependentParameter.LookupValues?.Clear();
            if(sourceParameter1.Value == null || sourceParameter2.Value == null)
                return;
            var actualKey = GetKey(sourceParameter1.Value, sourceParameter2.Value);
            // A pair that no record matches clears the range.
            dependentParameter.Boundaries = values.TryGetValue(actualKey, out var boundaries) ? boundaries : null;
        }

        private void FillValues(List<(string sourceValue1, string sourceValue2, string dependentValue)> allRecords) {
            foreach(var pair in allRecords) {
                var actualKey = GetKey(NORRIRALookupValue.ExtractValue(pair.sourceValue1), NORRIRALookupValue.ExtractValue(pair.sourceValue2));
                // Example: the record (DN 15#15, PN 10#10, 0.5-3) is stored under 15&10 with range
                // 0.5 to 3; a later record with the same key replaces it.
                values[actualKey] = new NORRIRABoundaries(pair.dependentValue);
            }
        }

        private string GetKey(string value1, string value2) {
            return value1 + "&" + value2;
        }
    }
}
