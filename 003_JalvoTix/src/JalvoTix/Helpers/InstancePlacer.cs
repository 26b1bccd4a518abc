/*
 * Places instances of one catalog symbol through Revit's interactive placement prompt, then copies
 * the symbol's parameter values onto them. Place makes sure the symbol is loaded. PlaceCore
 * records the IDs of every element added while the prompt runs, using the DocumentChanged event.
 * Place then keeps the FamilyInstances of that symbol and applies the parameters to them in one
 * transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using JalvoTix.Models;
using System.Collections.Generic;
using System.Linq;

namespace JalvoTix.Helpers {
    class InstancePlacer {
        private UIDocument document;
        /// <summary>
        /// Cleared on each PlaceCore call; it can also hold elements other than the placed
        /// instances, hence the filter in Place.
        /// </summary>
        List<ElementId> addedElementIds = new List<ElementId>();
        public InstancePlacer(UIDocument document) {
            this.document = document;
        }

        public bool Place(NORRIRAFamilySymbol norriRaFamilySymbol) {
            var isFamilySymbolLoaded = FamilyHelper.IsFamilySymbolLoaded(document.Document, norriRaFamilySymbol.Family, norriRaFamilySymbol.Name);
            // A transaction is started only when the symbol is missing or inactive, because
            // GetSymbol then changes the document through subtransactions; an active symbol is
            // returned with no change.
            var transaction = new Transaction(document.Document, "Загрузка семейства");
            if(!isFamilySymbolLoaded) 
                transaction.Start();
            var familySymbol = FamilyHelper.GetSymbol(document.Document, norriRaFamilySymbol.Family, norriRaFamilySymbol.Name);
            if(familySymbol == null) {
                if(!isFamilySymbolLoaded)
                    transaction.RollBack();
                return false;
            }
            if(!isFamilySymbolLoaded)
                transaction.Commit();

            PlaceCore(familySymbol);
            // The query is lazy, so Count and the loop each run it again.
            var familyInstances = addedElementIds.Select(i => document.Document.GetElement(i))
                .Where(i => i is FamilyInstance)
                .Cast<FamilyInstance>()
                .Where(i => i.Symbol.Name == norriRaFamilySymbol.Name && i.Symbol.FamilyName == norriRaFamilySymbol.Family);
            // Placing nothing, or having no parameters to apply, still counts as success.
            if(familyInstances.Count() == 0 || norriRaFamilySymbol.Parameters.Count == 0)
                return true;
            var parameterApplier = new ParameterApplier(norriRaFamilySymbol.Parameters);
            bool isApplied = true;
            transaction = new Transaction(document.Document, "Вставка элемента");
            transaction.Start();
            foreach(var familyInstance in familyInstances) {
                if(!parameterApplier.Apply(familyInstance))
                    isApplied = false;
            }
            transaction.Commit();
            if(!isApplied) {
                TaskDialog.Show("Внимание!", "Не удалось применить некоторые параметры.");
            }
            return true;
        }

        private void PlaceCore(FamilySymbol familySymbol) {
            addedElementIds.Clear();
            // The handler is attached only while the prompt runs; the catch makes sure it is
            // detached even when the prompt ends with an exception.
            document.Application.Application.DocumentChanged += OnDocumentChanged;
            try {
                document.PromptForFamilyInstancePlacement(familySymbol);
            } catch {

            }
            document.Application.Application.DocumentChanged -= OnDocumentChanged;
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e) {
            var addedIds = e.GetAddedElementIds();
            if(addedIds.Count > 0)
                addedElementIds.AddRange(addedIds);
        }
    }
}
