/*
 * Narrows a parameter's choices by one source parameter. Pairs are grouped once into lists keyed
 * by the source value, and each Value change of the source refills the dependent's LookupValues
 * from the matching list.
 */
using System.Collections.Generic;

namespace JalvoTix.Models {
    class NORRIRASimpleLookupDependency {
        NORRIRAParameter sourceParameter;
        NORRIRAParameter dependentParameter;
        Dictionary<string, List<NORRIRALookupValue>> values = new Dictionary<string, List<NORRIRALookupValue>>();
        public NORRIRASimpleLookupDependency(NORRIRAParameter sourceParameter, NORRIRAParameter dependentParameter, List<(string sourceValue, string dependentValue)> allPairs) {
            this.sourceParameter = sourceParameter;
            this.dependentParameter = dependentParameter;
            // The dependent's own parsed choices are replaced, so only these pairs supply them.
            this.dependentParameter.InitLookupCollection();
            FillValues(allPairs);
            SubscribeOnChanges(sourceParameter);
        }

        private void SubscribeOnChanges(NORRIRAParameter sourceParameter) {
            sourceParameter.PropertyChanged += (s, e) => {
                if(e.PropertyName != "Value")
                    return;
                // Saved so the value can be restored if the new list still contains it; a null
                // source empties the list and leaves the value as it was.
                var current = dependentParameter.Value;
                dependentParameter.LookupValues.Clear();
                if(sourceParameter.Value == null)
                    return;
                dependentParameter.Value = null;
                foreach(var lookup in values[sourceParameter.Value]) {
                    dependentParameter.LookupValues.Add(lookup);
                    if(current != null && current == lookup.Value)
                        dependentParameter.Value = lookup.Value;
                }
                // A single choice is selected outright; for example, source 15 with one pair from
                // 15 to 20 sets Value to 20.
                if(dependentParameter.LookupValues.Count == 1)
                    dependentParameter.Value = dependentParameter.LookupValues[0].Value;
            };
        }

        private void FillValues(List<(string sourceValue, string dependentValue)> allPairs) {
            foreach(var pair in allPairs) {
                var sourceValue = NORRIRALookupValue.ExtractValue(pair.sourceValue);
                if(!values.ContainsKey(sourceValue)) {
                    values[sourceValue] = new List<NORRIRALookupValue>();
                }
                values[sourceValue].Add(new NORRIRALookupValue(pair.dependentValue));
            }
        }
    }
}
