/*
 * Finds a FamilySymbol in a Revit document by family name and optional type name, loading the
 * family's .rfa file when the document lacks it. GetSymbol searches the document first and
 * activates a found but inactive symbol inside a SubTransaction. Otherwise it locates the file
 * with GetFileName, loads it through LoadFamily under LoadOptions and searches again. All document
 * changes here go through SubTransactions or Activate, so callers must already hold an open
 * Transaction. LoadOptions is static and shared by every load.
 */
using Autodesk.Revit.DB;
using System.IO;
using System.Linq;

namespace JalvoTix.Helpers {
    class FamilyHelper {
        #region Private Types

        /// <summary>
        /// Load options that go on loading a family already in the document, keep the project's
        /// existing parameter values, and take a nested shared family from the file being loaded.
        /// </summary>
        private class FamilyLoadOptions : IFamilyLoadOptions {
            public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues) {
                overwriteParameterValues = false;
                return true;
            }

            public bool OnSharedFamilyFound(
                Family sharedFamily,
                bool familyInUse,
                out FamilySource source,
                out bool overwriteParameterValues
                ) {

                source = FamilySource.Family;
                overwriteParameterValues = false;
                return true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Used by every LoadFamily call; the static constructor sets it to a FamilyLoadOptions,
        /// and callers may replace it.
        /// </summary>
        public static IFamilyLoadOptions LoadOptions {
            get;
            set;
        }

        /// <summary>
        /// Builds a new FamilyLoadOptions on each read.
        /// </summary>
        public static IFamilyLoadOptions DefaultOptions {
            get {
                return new FamilyLoadOptions();
            }
        }

        /// <summary>
        /// Folder name joined to the assembly directory when GetSymbol gets no familiesPath.
        /// </summary>
        public static string FamiliesSubdir {
            get;
            set;
        } = "Families";

        #endregion

        #region Constructors
        static FamilyHelper() {
            LoadOptions = DefaultOptions;
        }
        #endregion

        #region Public Methods

        public static FamilySymbol GetSymbol(Document doc, string familyName, string symbolName = null, string familiesPath = null) {
            // The document knows a family by its name without the ".rfa" that GetFileName accepts.
            if(familyName.ToLower().EndsWith(".rfa"))
                familyName = familyName.Substring(0, familyName.Length - ".rfa".Length);
            //поиск созданных в проекте элементов
            FamilySymbol result = FindFamilySymbolInDocument(doc, familyName, symbolName);
            if(result != null) {
                // Activation gets its own subtransaction, which needs the caller's open
                // transaction.
                if(!result.IsActive) {
                    var t = new SubTransaction(doc);
                    t.Start();
                    Activate(result);
                    t.Commit();
                    t.Dispose();
                }
                //вернули тип элемента
                return result;
            }

            //поиск файла
            string fileName = GetFileName(familyName, familiesPath);

            // LoadFamily throws FileNotFoundException for a missing file and returns null when
            // Revit does not load it.
            var family = LoadFamily(doc, fileName);
            if(family == null)
                return null;

            // The search is repeated because the loaded family's symbols exist only now; if the
            // family has no symbol named symbolName, result stays null and Activate skips it.
            result = FindFamilySymbolInDocument(doc, familyName, symbolName);
            Activate(result);
            return result;
        }

        /// <summary>
        /// False both when no such symbol exists and when it exists but is inactive; unlike
        /// GetSymbol, the family name is used as given, with any .rfa kept.
        /// </summary>
        public static bool IsFamilySymbolLoaded(Document doc, string familyName, string symbolName) {
            return FindFamilySymbolInDocument(doc, familyName, symbolName)?.IsActive ?? false;
        }

        public static bool IsFamilyLoaded(Document doc, string familyName) {
            return FindFamilyInDocument(doc, familyName) != null;
        }
        #endregion

        #region Private Methods
        private static void Activate(FamilySymbol symbol) {
            if(symbol != null) {
                if(!symbol.IsActive)
                    symbol.Activate();
            }
        }
        private static Family LoadFamily(Document doc, string fileName) {
            if(!File.Exists(fileName)) {
                throw new FileNotFoundException("Не удалось найти файл семейства", fileName);
            }
            //загружаем семейство
            // Disposing a subtransaction that is still started, as when LoadFamily throws, rolls it
            // back.
            using SubTransaction transaction = new SubTransaction(doc);
            transaction.Start();
            Family family = null;
            bool result = doc.LoadFamily(fileName, LoadOptions, out family);
            if(!result) {
                transaction.RollBack();
                return null;
            }
            transaction.Commit();
            return family;
        }

        /// <summary>
        /// Names compare exactly and case-sensitively; without symbolName, whichever symbol of the
        /// family the collector yields first is returned.
        /// </summary>
        private static FamilySymbol FindFamilySymbolInDocument(Document doc, string familyName, string symbolName = null) {
            if(!string.IsNullOrEmpty(symbolName)) {
                return new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilySymbol))
                    .Cast<FamilySymbol>()
                    .FirstOrDefault(it => it.FamilyName == familyName && it.Name == symbolName);
            }
            return new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilySymbol))
                    .Cast<FamilySymbol>()
                    .FirstOrDefault(it => it.FamilyName == familyName);
        }

        /// <summary>
        /// Example: familyName Valve and no familiesPath give the assembly directory combined with
        /// Families and Valve.rfa; familiesPath Lib gives Lib\Valve.rfa.
        /// </summary>
        private static string GetFileName(string familyName, string familiesPath = null) {
            string correctFamilyName = familyName.ToLower().EndsWith(".rfa") ? familyName : familyName + ".rfa";
            if(!string.IsNullOrEmpty(familiesPath)) {
                return Path.Combine(familiesPath, correctFamilyName);
            }
            return Path.Combine(TaldaTor.Toolbox.Revit.Managed.ManagedUtils.GetAssemblyDirectory(), FamiliesSubdir, correctFamilyName);
        }

        private static Family FindFamilyInDocument(Document doc, string familyName) {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .FirstOrDefault(it => it.Name == familyName);
        }
        #endregion
    }
}
