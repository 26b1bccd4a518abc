/*
 * Ties a parameter's numeric range to one source parameter. Pairs are read once into a table from
 * source value to NORRIRABoundaries, and each Value change of the source assigns the matching
 * range to the dependent, or null when the source value is null.
 */
using System.Collections.Generic;

namespace JalvoTix.Models {
    class NORRIRASimpleBoundariesDependency {
        NORRIRAParameter sourceParameter;
        NORRIRAParameter dependentParameter;
        /// <summary>
        /// Keys are ExtractValue results, so they match the source's Value strings; a later pair
        /// with the same key replaces the earlier one.
        /// </summary>
        Dictionary<string, NORRIRABoundaries> values = new Dictionary<string, NORRIRABoundaries>();
        public NORRIRASimpleBoundariesDependency(NORRIRAParameter sourceParameter, NORRIRAParameter dependentParameter, List<(string sourceValue, string dependentValue)> allPairs) {
            this.sourceParameter = sourceParameter;
            this.dependentParameter = dependentParameter;
            FillValues(allPairs);
            SubscribeOnChanges(sourceParameter);
        }

        private void SubscribeOnChanges(NORRIRAParameter sourceParameter) {
            sourceParameter.PropertyChanged += (s, e) => {
                if(e.PropertyName != "Value")
                    return;
                if(sourceParameter.Value == null) {
                    dependentParameter.Boundaries = null;
                    return;
                }
                dependentParameter.Boundaries = values[sourceParameter.Value];
            };
        }

        private void FillValues(List<(string sourceValue, string dependentValue)> allPairs) {
            foreach(var pair in allPairs) {
                var sourceValue = NORRIRALookupValue.ExtractValue(pair.sourceValue);
                values[sourceValue] = new NORRIRABoundaries(pair.dependentValue);
            }
        }
    }
}
