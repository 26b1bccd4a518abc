/*
 * Narrows a parameter's list of choices by the values of two source parameters. The records are
 * grouped once into lists of NORRIRALookupValue keyed by both source values. On each Value change
 * of either source, the dependent's list is rebuilt from the matching group. Its previous value is
 * kept if the new list still offers it, and a single remaining choice is selected.
 */
using System.Collections.Generic;

namespace JalvoTix.Models {
    class NORRIRAComplexLookupDependency {
        NORRIRAParameter sourceParameter1;
        NORRIRAParameter sourceParameter2;
        NORRIRAParameter dependentParameter;
        Dictionary<string, List<NORRIRALookupValue>> values = new Dictionary<string, List<NORRIRALookupValue>>();
        public NORRIRAComplexLookupDependency(NORRIRAParameter sourceParameter1, NORRIRAParameter sourceParameter2, NORRIRAParameter dependentParameter, List<(string sourceValue1, string sourceValue2, string dependentValue)> allRecords) {
            this.sourceParameter1 = sourceParameter1;
            this.sourceParameter2 = sourceParameter2;
            this.dependentParameter = dependentParameter;
            // Replaces the dependent's own list, so its choices come only from these records.
            this.dependentParameter.InitLookupCollection();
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
            // The old value is saved before the list is cleared so it can be restored if still
            // offered; when either source is null, the list stays empty and the value is left
            // unchanged.
            var current = dependentParameter.Value;
            dependentParameter.LookupValues.Clear();
            if(sourceParameter1.Value == null || sourceParameter2.Value == null)
                return;
            var actualKey = GetKey(sourceParameter1.Value, sourceParameter2.Value);
            // Setting Value raises PropertyChanged, so dependencies that use this parameter as
            // their source update too.
            dependentParameter.Value = null;
            // A pair that no record matches leaves the list empty.
            foreach(var lookup in values.TryGetValue(actualKey, out var lookups) ? lookups : new List<NORRIRALookupValue>()) {
                dependentParameter.LookupValues.Add(lookup);
                if(current != null && current == lookup.Value)
                    dependentParameter.Value = lookup.Value;
            }
            // Example: 15&10 maps to 20 and 25; a previous value of 25 is kept, a previous 32
            // leaves Value null, and a group holding only 20 selects 20.
            if(dependentParameter.LookupValues.Count == 1)
                dependentParameter.Value = dependentParameter.LookupValues[0].Value;
        }

        private void FillValues(List<(string sourceValue1, string sourceValue2, string dependentValue)> allRecords) {
            foreach(var pair in allRecords) {
                var actualKey = GetKey(NORRIRALookupValue.ExtractValue(pair.sourceValue1), NORRIRALookupValue.ExtractValue(pair.sourceValue2));
                if(!values.ContainsKey(actualKey)) {
                    values[actualKey] = new List<NORRIRALookupValue>();
                }
                values[actualKey].Add(new NORRIRALookupValue(pair.dependentValue));
            }
        }

        private string GetKey(string value1, string value2) {
            return value1 + "&" + value2;
        }
    }
}
