/*
 * Checks ElementsViewModel against rows that each test writes into Data.db with Catalogue and then
 * reads back through Catalogue.Load. The first tests cover type lists, text filtering and
 * selection. The rest cover a size's parameters: label ranking, lookups and validation, and
 * Constraints rows in which a driver parameter's value narrows another parameter's choices or
 * range. Each test writes inside its using block and loads after it, and the SQLite tests are
 * skipped off X64 through SQLiteFact.
 */
using System;
using System.Linq;
using System.Reflection;
using JalvoTix.Models;
using Xunit;

namespace AddIn.Tests
{
    /// <summary>Jobs 5a and 5b: the catalogue's view model over rows the tests put in Data.db.</summary>
    public class CatalogueTests
    {
        /// <summary>
        /// TypeId values written to Parameters rows. The tests below expect Integer to reject
        /// "abc", Double to accept "2.5" and an empty Text value to be invalid.
        /// </summary>
        private const int Integer = 2, Text = 3, Double = 4;

        /// <summary>
        /// Single makes a test fail if the name is missing or occurs twice.
        /// </summary>
        private static NORRIRAParameter Parameter(NORRIRAFamilySymbol symbol, string name) => symbol.Parameters.Single(it => it.ParameterName == name);

        private static string[] Descriptions(JalvoTix.ViewModels.ElementsViewModel viewModel) => viewModel.Items.Select(it => it.Description).ToArray();

        [SQLiteFact]
        public void ItemsAreSortedByDescriptionUnderTypesHeadedByAll()
        {
            using (var catalogue = new Catalogue())
            {
                // Written in reverse alphabetical order, so the expected order shows sorting
                // rather than insertion order.
                catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                catalogue.Symbol("Арматура", "Арматура", "Tee", "DN20");
            }

            var viewModel = Catalogue.Load();

            // The "<Все>" entry heads the sorted type names and is also the type selected at the
            // start.
            Assert.Equal(new[] { "<Все>", "Арматура", "Клапаны" }, viewModel.Types);
            Assert.Equal(new[] { "Арматура", "Клапан" }, Descriptions(viewModel));
            Assert.Equal("<Все>", viewModel.SelectedType);
            // With no choice made, the first visible item is selected.
            Assert.Same(viewModel.Items[0], viewModel.SelectedItem);
            Assert.True(viewModel.ItemSettingsVisible);
        }

        [SQLiteFact]
        public void FiltersByTypeByDescriptionAndByPartNumbersOfTwoOrMoreCharacters()
        {
            using (var catalogue = new Catalogue())
            {
                // The arguments run type, description, family, size name and part number. The
                // filters below are expected to match descriptions and part numbers.
                catalogue.Symbol("Клапаны", "Клапан шаровой", "Valve", "DN20", "KV-20 X");
                catalogue.Symbol("Арматура", "Арматура", "Tee", "DN15", "AR15");
                catalogue.Symbol("Фитинги", "Тройник", "Tee", "DN25", "T");
            }

            var viewModel = Catalogue.Load();

            viewModel.SelectedType = "Клапаны";
            Assert.Equal(new[] { "Клапан шаровой" }, Descriptions(viewModel));
            viewModel.SelectedType = "<Все>";
            // Matching ignores case: "ШАР" finds "шаровой" in the description.
            viewModel.Filter = "ШАР";
            Assert.Equal(new[] { "Клапан шаровой" }, Descriptions(viewModel));
            // "ar1" is in no description, but it matches the part number "AR15", again ignoring
            // case.
            viewModel.Filter = "ar1";
            Assert.Equal(new[] { "Арматура" }, Descriptions(viewModel));
            // "x" occurs in "KV-20 X", yet this one-character filter is expected to match nothing.
            viewModel.Filter = "x";
            Assert.Empty(viewModel.Items);
            // With nothing visible there is no selection, and the item settings are hidden.
            Assert.Null(viewModel.SelectedItem);
            Assert.False(viewModel.ItemSettingsVisible);
        }

        [SQLiteFact]
        public void TheSelectionIsKeptWhileVisibleElseTheFirstItemIsSelected()
        {
            using (var catalogue = new Catalogue())
            {
                catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20", "KV20");
                catalogue.Symbol("Клапаны", "Кран", "Tap", "DN20", "KR20");
                catalogue.Symbol("Фитинги", "Тройник", "Tee", "DN20", "TR20");
            }

            var viewModel = Catalogue.Load();
            var tap = viewModel.Items.Single(it => it.Description == "Кран");
            viewModel.SelectedItem = tap;

            // "20" is in all three part numbers, so the selected tap stays visible and stays
            // selected.
            viewModel.Filter = "20";
            Assert.Same(tap, viewModel.SelectedItem);
            // "tr" matches only "TR20", so with the tap hidden the selection moves to the first
            // visible item.
            viewModel.Filter = "tr";
            Assert.Equal("Тройник", viewModel.SelectedItem.Description);
        }

        [SQLiteFact]
        public void SizesLabelsAndFamilyNamesFollowTheirRules()
        {
            using (var catalogue = new Catalogue())
            {
                var item = catalogue.Item("Клапаны", "Клапан");
                // The labels are written in the order 1", 1/2", 3/4" but are expected by size:
                // 1/2", 3/4", 1".
                catalogue.Symbol(item, "Valve", "a", label: "1\"");
                catalogue.Symbol(item, "Valve", "b", label: "1/2\"");
                catalogue.Symbol(item, "Valve", "c", label: "3/4\"");
                var bends = catalogue.Item("Отводы", "Отвод");
                catalogue.Symbol(bends, "Bend", "a", label: "1\"");
                catalogue.Symbol(bends, "Bend", "b", label: "1/2\"");
                catalogue.Symbol(bends, "Bend", "c", label: "DN15");
                catalogue.Symbol(bends, "Bend", "d", label: "3/4\"");
                var other = catalogue.Item("Краны", "Кран");
                // This size gets no label and is expected to show its name, "Tap". The lookup
                // "15;Двадцать#20" splits at ';', and '#' separates the shown label "Двадцать"
                // from its value "20". The family "Кран {DN}" takes DN's value in place of {DN},
                // so the initial "15" gives "Кран 15".
                catalogue.Parameter(catalogue.Symbol(other, "Кран {DN}", "Tap"), "DN", Text, "15;Двадцать#20", initialValue: "15");
                // An empty label stays empty rather than falling back to the name.
                catalogue.Symbol(other, "Tap", "Empty", label: "");
            }

            var viewModel = Catalogue.Load();

            var valve = viewModel.Items.Single(it => it.Description == "Клапан");
            Assert.Equal(new[] { "1/2\"", "3/4\"", "1\"" }, valve.Symbols.Select(it => it.Label));
            Assert.Same(valve.Symbols[0], valve.SelectedSymbol);
            // Ranked labels come before unranked ones, whatever the order of their ids.
            var bend = viewModel.Items.Single(it => it.Description == "Отвод");
            Assert.Equal(new[] { "1/2\"", "3/4\"", "1\"", "DN15" }, bend.Symbols.Select(it => it.Label));
            var tap = viewModel.Items.Single(it => it.Description == "Кран").Symbols;
            Assert.Equal("Tap", tap[0].Label);
            Assert.Equal("", tap[1].Label);
            Assert.Equal("Кран 15", tap[0].Family);
            Assert.Equal(new[] { "15", "Двадцать" }, Parameter(tap[0], "DN").LookupValues.Select(it => it.Label));
            // Setting the value behind the label "Двадцать" renames the family to "Кран 20".
            Parameter(tap[0], "DN").Value = "20";
            Assert.Equal("Кран 20", tap[0].Family);
        }

        [SQLiteFact]
        public void IntegerDoubleAndRangedValuesAreValidatedAndTheSizeWithThem()
        {
            using (var catalogue = new Catalogue())
            {
                var symbol = catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                // Count is an Integer starting at "abc", so it begins invalid.
                catalogue.Parameter(symbol, "Count", Integer, initialValue: "abc");
                catalogue.Parameter(symbol, "Length", Double, initialValue: "2.5");
                // Angle's 60 lies above its 10-50 boundaries, so it is invalid, and its shown
                // label gains the range.
                catalogue.Parameter(symbol, "Angle", Integer, boundaries: "10-50", initialValue: "60");
                // Mark has no initial value, and an empty Text parameter counts as invalid.
                catalogue.Parameter(symbol, "Mark", Text);
            }

            var size = Catalogue.Load().SelectedItem.SelectedSymbol;

            Assert.False(Parameter(size, "Count").IsValid);
            Assert.True(Parameter(size, "Length").IsValid);
            Assert.False(Parameter(size, "Angle").IsValid);
            Assert.Equal("Angle (10-50)", Parameter(size, "Angle").ActualLabel);
            Assert.False(Parameter(size, "Mark").IsValid);
            // A size is valid only when every one of its parameters is.
            Assert.False(size.IsValid);

            Parameter(size, "Count").Value = "3";
            Parameter(size, "Angle").Value = "x";
            Assert.False(Parameter(size, "Angle").IsValid);
            // 50, the upper end of 10-50, is accepted.
            Parameter(size, "Angle").Value = "50";
            Parameter(size, "Mark").Value = "M";
            Parameter(size, "Length").Value = "x";
            // Length's "x" alone keeps the size invalid after the other three were fixed.
            Assert.False(size.IsValid);
            Parameter(size, "Length").Value = "2";
            Assert.True(size.IsValid);
        }

        [SQLiteFact]
        public void ASimpleLookupFollowsItsDriver()
        {
            int symbol;
            using (var catalogue = new Catalogue())
            {
                symbol = catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                catalogue.Parameter(symbol, "DN", Text);
                catalogue.Parameter(symbol, "PN", Text);
                // Each Constraints row pairs a DN with a PN. DN's lookup is expected to list the
                // distinct DN values: 15, 20 and 25.
                foreach (var (dn, pn) in new[] { ("15", "10"), ("15", "16"), ("20", "16"), ("20", "25"), ("25", "40") })
                {
                    catalogue.Constraint(symbol, ("DN", dn), ("PN", pn, null));
                }
            }

            var size = Catalogue.Load().SelectedItem.SelectedSymbol;
            var pnValues = Parameter(size, "PN");
            Assert.Equal(new[] { "15", "20", "25" }, Parameter(size, "DN").LookupValues.Select(it => it.Value));
            // PN offers nothing until DN has a value.
            Assert.Empty(pnValues.LookupValues);

            Parameter(size, "DN").Value = "15";
            Assert.Equal(new[] { "10", "16" }, pnValues.LookupValues.Select(it => it.Value));
            // With two choices and no initial value, PN stays unset.
            Assert.Null(pnValues.Value);
            pnValues.Value = "16";
            Parameter(size, "DN").Value = "20";
            // DN 20 still offers 16, so the chosen 16 is kept.
            Assert.Equal(new[] { "16", "25" }, pnValues.LookupValues.Select(it => it.Value));
            Assert.Equal("16", pnValues.Value);
            Parameter(size, "DN").Value = "25";
            // DN 25 offers only 40, which is set without a choice being made.
            Assert.Equal("40", pnValues.Value);
        }

        [SQLiteFact]
        public void ASimpleRangeFollowsItsDriverAndMovesAValueOutsideToItsMinimum()
        {
            using (var catalogue = new Catalogue())
            {
                var symbol = catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                catalogue.Parameter(symbol, "DN", Text);
                catalogue.Parameter(symbol, "Length", Integer, initialValue: "30");
                // Length's value columns are null; the boundaries column gives the range that
                // applies for each DN.
                catalogue.Constraint(symbol, ("DN", "15"), ("Length", null, "10-50"));
                catalogue.Constraint(symbol, ("DN", "20"), ("Length", null, "40-100"));
            }

            var size = Catalogue.Load().SelectedItem.SelectedSymbol;
            var length = Parameter(size, "Length");

            Parameter(size, "DN").Value = "15";
            Assert.Equal("Length (10-50)", length.ActualLabel);
            // 30 lies inside 10-50 and is kept.
            Assert.Equal("30", length.Value);
            Parameter(size, "DN").Value = "20";
            // 30 lies below 40-100, so it moves to that range's minimum.
            Assert.Equal("40", length.Value);
            length.Value = "x";
            Parameter(size, "DN").Value = "15";
            // A value that isn't a number is likewise replaced by the minimum, here 10.
            Assert.Equal("10", length.Value);
            Parameter(size, "DN").Value = null;
            // Clearing the driver removes the range from the label.
            Assert.Equal("Length", length.ActualLabel);
        }

        [SQLiteFact]
        public void AComplexLookupFollowsBothDrivers()
        {
            using (var catalogue = new Catalogue())
            {
                var symbol = catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                catalogue.Parameter(symbol, "DN", Text);
                catalogue.Parameter(symbol, "PN", Text);
                catalogue.Parameter(symbol, "Seal", Text);
                foreach (var (dn, pn, material) in new[] { ("15", "10", "EPDM"), ("15", "10", "FKM"), ("15", "16", "EPDM"), ("20", "16", "PTFE") })
                {
                    // Each row ties a Seal to a DN and PN pair, and Seal's choices come from the
                    // rows that match both.
                    catalogue.Constraint(symbol, ("DN", dn), ("PN", pn, null), ("Seal", material, null));
                }
            }

            var size = Catalogue.Load().SelectedItem.SelectedSymbol;
            var seal = Parameter(size, "Seal");

            Parameter(size, "DN").Value = "15";
            Assert.Equal(new[] { "10", "16" }, Parameter(size, "PN").LookupValues.Select(it => it.Value));
            Parameter(size, "PN").Value = "10";
            // DN 15 with PN 10 matches two rows, EPDM and FKM.
            Assert.Equal(new[] { "EPDM", "FKM" }, seal.LookupValues.Select(it => it.Value));
            seal.Value = "EPDM";
            Parameter(size, "PN").Value = "16";
            // DN 15 with PN 16 matches one row, and its EPDM equals the chosen seal, so the seal
            // stays.
            Assert.Equal("EPDM", seal.Value);
            Parameter(size, "DN").Value = "20";
            // DN 20 has a single row, so PN and Seal both take that row's only values, 16 and
            // PTFE.
            Assert.Equal("16", Parameter(size, "PN").Value);
            Assert.Equal("PTFE", seal.Value);
            Parameter(size, "PN").Value = "10";
            // No row has DN 20 with PN 10, so Seal has nothing to offer.
            Assert.Empty(seal.LookupValues);
        }

        [SQLiteFact]
        public void AComplexRangeFollowsBothDrivers()
        {
            using (var catalogue = new Catalogue())
            {
                var symbol = catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                catalogue.Parameter(symbol, "DN", Text);
                // PN's choices come from its own lookup, "10;16", not from the Constraints rows.
                catalogue.Parameter(symbol, "PN", Text, "10;16");
                catalogue.Parameter(symbol, "Length", Double, initialValue: "45");
                // In these rows the PN value sits in the Parameter2Boundaries column, and Length's
                // range sits in Parameter3Boundaries.
                catalogue.Constraint(symbol, ("DN", "15"), ("PN", null, "10"), ("Length", null, "10-50"));
                catalogue.Constraint(symbol, ("DN", "15"), ("PN", null, "16"), ("Length", null, "20-40"));
                catalogue.Constraint(symbol, ("DN", "20"), ("PN", null, "10"), ("Length", null, "30-60"));
            }

            var size = Catalogue.Load().SelectedItem.SelectedSymbol;
            var length = Parameter(size, "Length");

            Parameter(size, "DN").Value = "15";
            Parameter(size, "PN").Value = "10";
            Assert.Equal("Length (10-50)", length.ActualLabel);
            // 45 lies inside 10-50 and is kept.
            Assert.Equal("45", length.Value);
            Parameter(size, "PN").Value = "16";
            Assert.Equal("Length (20-40)", length.ActualLabel);
            // 45 is above 20-40, yet it moves to the minimum, 20, not to the maximum.
            Assert.Equal("20", length.Value);
            // No record for DN 20 with PN 16: the range is cleared.
            Parameter(size, "DN").Value = "20";
            Assert.Equal("Length", length.ActualLabel);
        }

        /// <summary>
        /// This test opens no SQLite, so it uses a plain Fact and runs on any architecture.
        /// </summary>
        [Fact]
        public void TheResourcesResolverSkipsFilesThatAreNotAssemblies()
        {
            // The resolver that MaterialDesignLoader hooks on AssemblyResolve; SQLite.Interop.dll beside
            // JalvoTix.dll is a native library.
            var resolve = typeof(TaldaTor.Utils.MaterialDesignLoader).GetMethod("LoadMaterialDesign", BindingFlags.NonPublic | BindingFlags.Static);

            // The private static handler is invoked by reflection with a null sender. A name that
            // no file provides is expected to give null, without the native SQLite.Interop.dll in
            // that folder making the call throw.
            Assert.Null(resolve.Invoke(null, new object[] { null, new ResolveEventArgs("Absent, Version=1.0.0.0") }));
        }
    }
}
