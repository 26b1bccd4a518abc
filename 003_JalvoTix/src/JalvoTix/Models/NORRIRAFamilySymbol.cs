/*
 * Describes one catalog family type: its family name template, type name, part numbers, label and
 * editable parameters. The family name is computed on every read by replacing {ParameterName}
 * placeholders with the parameters' current values. IsValid is derived from the parameters and is
 * raised again whenever any of them reports an IsValid change.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalvoTix.Models {
    class NORRIRAFamilySymbol : BindableBase {
        private static readonly char partNumbersSeparator = ' ';
        private string family;
        public int Id { get; private set; }
        public string Family {
            // Recomputed on each read and never announced through PropertyChanged.
            get { return GetActualFamilyName(); }
            private set { family = value; } }
        public string Name { get; private set; }
        public List<string> PartNumbers { get; private set; }
        public string Label { get; private set; }
        /// <summary>
        /// True when there are no parameters; otherwise true only when every parameter is valid.
        /// </summary>
        public bool IsValid { get {
                if(Parameters.Count == 0) 
                    return true;
                return Parameters.All(p => p.IsValid);
            } }
        public ObservableCollection<NORRIRAParameter> Parameters { get; private set; }
        public NORRIRAFamilySymbol(int id, string family, string name, string partNumber, string label, IEnumerable<NORRIRAParameter> parameters) {
            Id = id;
            Family = family;
            Name = name;
            PartNumbers = GetPartNumbers(partNumber);
            Label = label;
            Parameters = new ObservableCollection<NORRIRAParameter>();
            foreach(var parameter in parameters) {
                Parameters.Add(parameter);
                parameter.PropertyChanged += OnParameterPropertyChanged;
            }
        }

        private List<string> GetPartNumbers(string partNumberString) {
            List<string> result = new List<string>();
            if(string.IsNullOrEmpty(partNumberString))
                return result;
            // Example: "A12  B34 " gives A12 and B34; runs of spaces leave no empty entries.
            var parts = partNumberString.Split(new[] { partNumbersSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach(var part in parts)
                result.Add(part.Trim());
            return result;
        }

        private void OnParameterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if(e.PropertyName == "IsValid")
                RaisePropertyChanged("IsValid");
        }

        private string GetActualFamilyName() {
            string actualFamily = family;
            foreach(var parameter in Parameters)
                actualFamily = ApplyParameterWildcardToFamilyName(parameter, actualFamily);
            return actualFamily;
        }

        private string ApplyParameterWildcardToFamilyName(NORRIRAParameter parameter, string familyName) {
            string placeholder = "{" + parameter.ParameterName + "}";
            // Example: family Valve {DN} with parameter DN set to 15 gives Valve 15. A null value
            // makes Replace remove the placeholder, and a name without the placeholder is
            // unchanged.
            return familyName.Replace(placeholder, parameter.Value);
        }
    }
}
