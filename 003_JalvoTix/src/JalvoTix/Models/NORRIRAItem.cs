/*
 * Holds one catalog entry for display: its text, preview image path and family symbols, sorted by
 * FamilySymbolComparer with the first one preselected.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalvoTix.Helpers;

namespace JalvoTix.Models {
    class NORRIRAItem : BindableBase {
        private static readonly IComparer<NORRIRAFamilySymbol> comparer = new FamilySymbolComparer();
        private static readonly string PreviewsFolder = "Previews";
        private static readonly string PreviewsFormat = "png";
        private NORRIRAFamilySymbol selectedSymbol;
        public string Type { get; private set; }
        public string Description { get; private set; }
        public string FamilySymbolLabel { get; private set; }
        public string Preview { get; private set; }
        /// <summary>
        /// Relative path built from the folder, the name and the format; Preview valve gives
        /// Previews\valve.png.
        /// </summary>
        public string ActualPreviewImage { get { return PreviewsFolder + "\\" + Preview + "." + PreviewsFormat; } }
        public ObservableCollection<NORRIRAFamilySymbol> Symbols { get; private set; }
        public NORRIRAFamilySymbol SelectedSymbol { get { return selectedSymbol; } set { SetProperty(ref selectedSymbol, value); } }
        public NORRIRAItem(string type, string description, string familySymbolLabel, string preview, IEnumerable<NORRIRAFamilySymbol> symbols) {
            Type = type;
            Description = description;
            FamilySymbolLabel = familySymbolLabel;
            Preview = preview;
            Symbols = new ObservableCollection<NORRIRAFamilySymbol>();
            // OrderBy is stable, so symbols the comparer ranks equal keep their input order.
            var ordered = symbols.OrderBy(i => i, comparer);
            foreach(var symbol in ordered)
                Symbols.Add(symbol);
            // Null when no symbols are given; SetProperty raises PropertyChanged for
            // SelectedSymbol.
            SelectedSymbol = Symbols.FirstOrDefault();
        }
    }
}
