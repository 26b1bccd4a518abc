/*
 * Builds a filterable catalog from database tables and exposes it to WPF bindings. The constructor
 * reads every table fully into memory and joins the rows into NORRIRAItem objects with nested
 * symbols and parameters. It also turns constraint rows into dependency objects linking parameters
 * of the same symbol. Changing SelectedType or Filter rebuilds the visible Items through
 * FilterItems. FilterItems keeps the current selection while it still passes and otherwise falls
 * back to the first visible item.
 */
namespace JalvoTix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Helpers;
    using Models;
    using Prism.Mvvm;

    internal class ElementsViewModel : BindableBase
    {
        /// <summary>
        /// Sentinel placed at index 0 of Types. While it is selected, FilterItems skips the type
        /// check entirely.
        /// </summary>
        private static readonly string AllTypesItem = "<Все>";

        private NORRIRAItem selectedItem;
        private string selectedType;
        private string filter;
        /// <summary>
        /// Full sorted list of items. Items is cleared and refilled from it on every filter change.
        /// </summary>
        private List<NORRIRAItem> allItems;
        /// <summary>
        /// Holds a reference to each dependency object created in FillDependencies for the lifetime
        /// of the view model.
        /// </summary>
        private List<object> dependencies = new List<object>();

        public ElementsViewModel(ElementsDbContext dbContext)
        {
            // Each table is materialized with ToList, so every join below is an in-memory scan of
            // these lists rather than a query.
            var constraints = dbContext.Constraints.ToList();
            var families = dbContext.Families.ToList();
            var symbols = dbContext.FamilySymbols.ToList();
            var items = dbContext.Items.ToList();
            var parameterTypes = dbContext.ParameterTypes.ToList();
            var parameters = dbContext.Parameters.ToList();
            var types = dbContext.Types.ToList();

            Items = new ObservableCollection<NORRIRAItem>();
            allItems = new List<NORRIRAItem>();
            foreach (var item in items)
            {
                // An item whose TypeId has no matching row gets a null type.
                var type = types.FirstOrDefault(i => i.Id == item.TypeId)?.Name;
                var description = item.Description;
                var label = item.FamilySymbolLabel;
                var imagePath = item.Preview;
                var symbolsToAdd = GetSymbols(item, families, symbols, parameterTypes, parameters, constraints);

                allItems.Add(new NORRIRAItem(type, description, label, imagePath, symbolsToAdd));
            }

            // FilterItems walks allItems in order, so this sort by Description is also the display
            // order of Items.
            allItems = allItems.OrderBy(i => i.Description).ToList();

            // Each distinct type name appears once in sorted order after the sentinel. For
            // example, types B, A, B give the sentinel, then A, then B.
            Types = allItems.Select(i => i.Type).Distinct().OrderBy(i => i).ToList();
            Types.Insert(0, AllTypesItem);

            // SelectedItem is set first. Assigning the sentinel to SelectedType then already runs
            // FilterItems through its setter, because the value changes from null. The explicit
            // call below repeats the same pass.
            SelectedItem = allItems.FirstOrDefault();
            SelectedType = Types.FirstOrDefault();

            FilterItems();
        }

        public string WindowTitle => "Каталог NORRIRA (" + TaldaTor.Utils.Version.AssemblyVersion + ")";

        public NORRIRAItem SelectedItem
        {
            get => this.selectedItem;
            // SetProperty raises PropertyChanged only when the value differs. ItemSettingsVisible
            // is not re-raised here, only from FilterItems.
            set => this.SetProperty(ref this.selectedItem, value);
        }

        public string SelectedType
        {
            get => this.selectedType;
            set
            {
                // Assigning the same type again does not re-filter.
                if (this.SetProperty(ref this.selectedType, value))
                {
                    this.FilterItems();
                }
            }
        }

        public string Filter
        {
            get => this.filter;
            set
            {
                if (this.SetProperty(ref this.filter, value))
                {
                    this.FilterItems();
                }
            }
        }

        public List<string> Types { get; }

        public ObservableCollection<NORRIRAItem> Items { get; }

        /// <summary>
        /// Computed on read. Bindings learn about changes only when FilterItems raises it after
        /// resetting the selection.
        /// </summary>
        public bool ItemSettingsVisible => this.SelectedItem != null && !string.IsNullOrEmpty(this.SelectedType);

        /// <summary>
        /// Clears Items and re-adds, in allItems order, each item that matches the selected type
        /// (or any type when the sentinel is selected) and passes the text filter. It also notes
        /// whether the current selection is among them.
        /// </summary>
        private void FilterItems()
        {
            // Built from the current Filter value, which is null until the user types.
            var filter = new StringFilter(this.Filter);

            this.Items.Clear();
            bool resetSelection = true;
            this.allItems.ForEach(i =>
            {
                if (this.SelectedType == AllTypesItem || i.Type == this.SelectedType)
                {
                    if (filter.IsPassing(i))
                    {
                        this.Items.Add(i);

                        if (ReferenceEquals(i, this.SelectedItem))
                        {
                            resetSelection = false;
                        }
                    }
                }
            });

            // If the selected item did not survive the filter, the first visible item becomes
            // selected, or null when nothing passes. For example, with an item of type A selected
            // and type B chosen, selection moves to the first B item.
            if (this.SelectedItem == null || resetSelection)
            {
                this.SelectedItem = this.Items.FirstOrDefault();
                this.RaisePropertyChanged(nameof(this.ItemSettingsVisible));
            }
        }

        /// <summary>
        /// Collects the FamilySymbols rows whose ItemId equals the item's Id and wraps each one
        /// with its family name and its parameters. A missing family row gives a null family name.
        /// </summary>
        private IEnumerable<NORRIRAFamilySymbol> GetSymbols(
            Items item,
            List<Families> families,
            List<FamilySymbols> familySymbols,
            List<ParameterTypes> parameterTypes,
            List<Parameters> parameters,
            List<Constraints> constraints)
        {
            var symbolsToAdd = new List<NORRIRAFamilySymbol>();
            var symbols = familySymbols.Where(i => i.ItemId == item.Id);
            foreach (var symbol in symbols)
            {
                var familyName = families.FirstOrDefault(i => i.Id == symbol.FamilyId)?.Name;
                var symbolName = symbol.Name;
                var partNumber = symbol.PartNumber;
                // Symbols without a Label are shown by their Name.
                var symbolLabel = symbol.Label ?? symbolName;
                var symbolId = symbol.Id;
                var parametersToAdd = GetParameters(symbol, parameterTypes, parameters, constraints);
                symbolsToAdd.Add(new NORRIRAFamilySymbol(symbolId, familyName, symbolName, partNumber, symbolLabel, parametersToAdd));
            }

            return symbolsToAdd;
        }

        /// <summary>
        /// Creates one NORRIRAParameter for each Parameters row whose SymbolId equals the symbol's
        /// Id. It then wires that symbol's constraint rows into dependencies between those
        /// parameters.
        /// </summary>
        private IEnumerable<NORRIRAParameter> GetParameters(
            FamilySymbols symbol,
            List<ParameterTypes> parameterTypes,
            List<Parameters> parameters,
            List<Constraints> constraints)
        {
            var parametersToAdd = new List<NORRIRAParameter>();
            var symbolParameters = parameters.Where(i => i.SymbolId == symbol.Id);
            var symbolConstraints = constraints.Where(i => i.SymbolId == symbol.Id);
            foreach (var parameter in symbolParameters)
            {
                var label = parameter.Label;
                var key = parameter.ParameterName;
                var typeId = parameter.TypeId;
                var lookupValues = parameter.LookupValues;
                var boundaries = parameter.Boundaries;
                var initialValue = parameter.InitialValue;
                parametersToAdd.Add(new NORRIRAParameter(label, key, typeId, lookupValues, boundaries, initialValue));
            }

            // Must run after the whole parameter list for this symbol exists, because dependencies
            // find the parameters they depend on by name in that same list.
            this.FillDependencies(parametersToAdd, symbolConstraints.ToList());
            return parametersToAdd;
        }

        /// <summary>
        /// For each parameter, the constraint rows whose Parameter1Name matches it define how it
        /// depends on others, and the first such row decides the shape. An empty Parameter3Name
        /// means it depends on one parameter, otherwise on two. An empty Parameter2Boundaries means
        /// matching by values, otherwise by boundaries. Later rows for the same parameter are read
        /// as if they had the first row's shape.
        /// </summary>
        private void FillDependencies(List<NORRIRAParameter> parameters, List<Constraints> constraints)
        {
            foreach (var parameter in parameters)
            {
                var currentParameterConstraints =
                    constraints.Where(i => i.Parameter1Name == parameter.ParameterName);
                var firstConstraint = currentParameterConstraints.FirstOrDefault();
                // Parameters with no constraint rows are left exactly as loaded.
                if (firstConstraint != null)
                {
                    if (string.IsNullOrEmpty(firstConstraint.Parameter3Name))
                    {
                        // First throws InvalidOperationException if the named parameter is not
                        // among this symbol's parameters.
                        var dependOnParameter =
                            parameters.First(i => i.ParameterName == firstConstraint.Parameter2Name);
                        if (string.IsNullOrEmpty(firstConstraint.Parameter2Boundaries))
                        {
                            // Simple lookup
                            var allCombinations = currentParameterConstraints
                                .Select(i =>
                                    (i.Parameter1Value, i.Parameter2Value)).ToList();
                            // The parameter's lookup values become the distinct Parameter1Value
                            // entries, in row order. For example, rows (10,A), (10,B), (20,A) give
                            // lookup values 10 and 20, and all three pairs go to the dependency.
                            parameter.InitLookupCollection();
                            allCombinations.Select(i => i.Parameter1Value).Distinct().Select(i => new NORRIRALookupValue(i))
                                .ToList().ForEach(i => parameter.LookupValues.Add(i));
                            this.dependencies.Add(new NORRIRASimpleLookupDependency(
                                parameter,
                                dependOnParameter,
                                allCombinations));
                        }
                        else
                        {
                            // Simple boundaries
                            var allCombinations = currentParameterConstraints
                                .Select(i =>
                                    (i.Parameter1Value, i.Parameter2Boundaries)).ToList();
                            // Same lookup filling as the simple lookup case, but each value is
                            // paired with the row's Parameter2Boundaries instead of a single
                            // value.
                            parameter.InitLookupCollection();
                            allCombinations.Select(i => i.Parameter1Value).Distinct().Select(i => new NORRIRALookupValue(i))
                                .ToList().ForEach(i => parameter.LookupValues.Add(i));
                            this.dependencies.Add(new NORRIRASimpleBoundariesDependency(
                                parameter,
                                dependOnParameter,
                                allCombinations));
                        }
                    }
                    else
                    {
                        var dependOnParameter1 =
                            parameters.First(i => i.ParameterName == firstConstraint.Parameter2Name);
                        var dependOnParameter2 =
                            parameters.First(i => i.ParameterName == firstConstraint.Parameter3Name);
                        if (string.IsNullOrEmpty(firstConstraint.Parameter2Boundaries))
                        {
                            // Complex lookup
                            var allLookupsCombinations = currentParameterConstraints.Select(i =>
                                (i.Parameter1Value, i.Parameter2Value)).Distinct(
                                new StringPairEqualityComparer()).ToList();
                            var allLookupWithBoundariesCombinations = currentParameterConstraints.Select(i =>
                                (i.Parameter1Value, i.Parameter2Value,
                                    i.Parameter3Value)).ToList();
                            parameter.InitLookupCollection();
                            allLookupWithBoundariesCombinations.Select(i => i.Parameter1Value).Distinct().Select(i => new NORRIRALookupValue(i))
                                .ToList().ForEach(i => parameter.LookupValues.Add(i));
                            // Two dependencies are registered for this case. A simple one ties the
                            // parameter to the first parameter alone, and a complex one ties it to
                            // both.
                            this.dependencies.Add(new NORRIRASimpleLookupDependency(
                                parameter,
                                dependOnParameter1,
                                allLookupsCombinations));
                            this.dependencies.Add(new NORRIRAComplexLookupDependency(
                                parameter,
                                dependOnParameter1,
                                dependOnParameter2,
                                allLookupWithBoundariesCombinations));
                        }
                        else
                        {
                            // Complex boundaries
                            var allCombinations = currentParameterConstraints
                                .Select(i =>
                                    (i.Parameter1Value,
                                        i.Parameter2Boundaries,
                                        i.Parameter3Boundaries)).ToList();
                            parameter.InitLookupCollection();
                            allCombinations.Select(i => i.Parameter1Value).Distinct().Select(i => new NORRIRALookupValue(i))
                                .ToList().ForEach(i => parameter.LookupValues.Add(i));
                            this.dependencies.Add(new NORRIRAComplexBoundariesDependency(
                                parameter,
                                dependOnParameter1,
                                dependOnParameter2,
                                allCombinations));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares pairs by string equality of both items. Any pair containing a null hashes to 0,
        /// which keeps equal pairs with nulls in the same bucket.
        /// </summary>
        private class StringPairEqualityComparer : IEqualityComparer<(string, string)>
        {
            public bool Equals((string, string) x, (string, string) y)
            {
                return x.Item1 == y.Item1 &&
                       x.Item2 == y.Item2;
            }

            public int GetHashCode((string, string) obj)
            {
                if (obj.Item1 == null ||
                    obj.Item2 == null)
                {
                    return 0;
                }
                
                // XOR is symmetric, so (a,b) and (b,a) share a hash code, but Equals still tells
                // them apart.
                return obj.Item1.GetHashCode() ^ obj.Item2.GetHashCode();
            }
        }
    }
}
