/*
 * Holds one editable family parameter: its label, Revit parameter name, type, current string
 * value, and either a list of lookup choices or a numeric range. The Value and Boundaries setters
 * raise PropertyChanged for the derived IsValid and ActualLabel. Setting a range can replace the
 * value so that it fits. Dependency classes subscribe to Value changes and drive the LookupValues
 * and Boundaries of other parameters.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalvoTix.Models {
    class NORRIRAParameter : BindableBase {
        static readonly char lookupSeparator = ';';
        public enum NORRIRAParameterType {
            Bool = 1,
            Integer = 2,
            String = 3,
            Double = 4,
            ElementId = 5
        }
        
        public NORRIRAParameterType TypeId { get; private set; }
        public string Label { get; private set; }
        /// <summary>
        /// Example: label Length with range 10-20 reads Length (10-20).
        /// </summary>
        public string ActualLabel { get { return Boundaries == null ? Label : string.Format("{0} ({1}-{2})", Label, Boundaries.Min, Boundaries.Max); } }
        public string ParameterName { get; private set; }
        /// <summary>
        /// Null unless the constructor got lookup text or InitLookupCollection was called.
        /// </summary>
        public ObservableCollection<NORRIRALookupValue> LookupValues { get; private set; }
        string paramValue;
        NORRIRABoundaries boundaries;
        public string Value {
            get { return paramValue; }
            set {
                if(SetProperty(ref paramValue, value))
                    RaisePropertyChanged("IsValid");
            }
        }
        public NORRIRABoundaries Boundaries {
            get { return boundaries; }
            set {
                if(SetProperty(ref boundaries, value)) {
                    UpdateBoundedValue();
                    RaisePropertyChanged("ActualLabel");
                }
            }
        }

        /// <summary>
        /// An empty value is invalid. When a range is set, only the range is checked: an Integer or
        /// Double value must parse and lie within it.
        /// </summary>
        public bool IsValid { get {
                if(string.IsNullOrEmpty(Value))
                    return false;
                if(Boundaries != null) {
                    return IsInBounds();
                }
                switch(TypeId) {
                    case NORRIRAParameterType.Integer:
                        return int.TryParse(Value, out _);
                    case NORRIRAParameterType.Double:
                        return double.TryParse(Value, out _);
                    default:
                        return true;
                } 
            } }

        public NORRIRAParameter(string label, string parameterName, int parameterType, string lookupValues, string boundaries, string initialValue) {
            Label = label;
            ParameterName = parameterName;
            TypeId = (NORRIRAParameterType)parameterType;
            // A lookup list takes precedence, so a range string is read only when there is no
            // lookup text; for example, A#1;B#2 gives two choices with values 1 and 2.
            if(!string.IsNullOrEmpty(lookupValues)) {
                LookupValues = new ObservableCollection<NORRIRALookupValue>();
                var split = lookupValues.Split(lookupSeparator);
                foreach(var lookupValue in split)
                    LookupValues.Add(new NORRIRALookupValue(lookupValue));
            }
            else if(!string.IsNullOrEmpty(boundaries)) {
                // Set before Value, so a fixed range such as 5-5 first sets Value to Min; a
                // non-empty initialValue then replaces it.
                Boundaries = new NORRIRABoundaries(boundaries);
            }
            if(!string.IsNullOrEmpty(initialValue)) {
                Value = initialValue;
                return;
            }
            // With no initial value, a Bool starts as false and other types stay null, unless a
            // fixed range has already set one.
            switch(TypeId) {
                case NORRIRAParameterType.Bool:
                    Value = "false";
                    break;
            }
        }

        public void InitLookupCollection() {
            // Replaces any list parsed in the constructor with an empty one, without raising
            // PropertyChanged.
            LookupValues = new ObservableCollection<NORRIRALookupValue>();
        }

        /// <summary>
        /// A range with distinct ends keeps an empty or in-range value. Any other value, including
        /// every value under a fixed range, is set to Min for Integer and Double. Example: range
        /// 10-20 turns 25 into 10, and a Min of 2.7 gives an Integer 2 by truncation.
        /// </summary>
        private void UpdateBoundedValue() {
            if(Boundaries == null)
                return;
            if(!Boundaries.IsMinEqualsMax()) {
                if(string.IsNullOrEmpty(Value) || IsInBounds())
                    return;
            }                
            switch(TypeId) {
                case NORRIRAParameterType.Integer:
                    Value = string.Format("{0}", (int)Boundaries.Min);
                    break;
                case NORRIRAParameterType.Double:
                    Value = string.Format("{0}", Boundaries.Min);
                    break;
            }
        }

        /// <summary>
        /// Integer values must parse as int, so 3.5 is rejected; types other than Integer and
        /// Double always pass.
        /// </summary>
        private bool IsInBounds() {
            if(Boundaries == null)
                return true;
            try {
                switch(TypeId) {
                    case NORRIRAParameterType.Integer:
                        int intValue = int.Parse(Value);
                        return intValue >= Boundaries.Min && intValue <= Boundaries.Max;
                    case NORRIRAParameterType.Double:
                        double doubleValue = double.Parse(Value);
                        return doubleValue >= Boundaries.Min && doubleValue <= Boundaries.Max;
                    default:
                        return true;
                }
            } catch {
                // A value that is not a number is out of any range.
                return false;
            }
        }
    }
}
