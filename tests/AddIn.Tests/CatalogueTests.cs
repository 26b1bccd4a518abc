using System.Linq;
using Xunit;

namespace AddIn.Tests
{
    public class CatalogueTests
    {
        [SQLiteFact]
        public void ItemsAreSortedByDescriptionUnderTypesHeadedByAll()
        {
            using (var catalogue = new Catalogue())
            {
                catalogue.Symbol("Клапаны", "Клапан", "Valve", "DN20");
                catalogue.Symbol("Арматура", "Арматура", "Tee", "DN20");
            }

            var viewModel = Catalogue.Load();

            Assert.Equal(new[] { "<Все>", "Арматура", "Клапаны" }, viewModel.Types);
            Assert.Equal(new[] { "Арматура", "Клапан" }, viewModel.Items.Select(it => it.Description));
            Assert.Equal("<Все>", viewModel.SelectedType);
            Assert.Same(viewModel.Items[0], viewModel.SelectedItem);
        }
    }
}
