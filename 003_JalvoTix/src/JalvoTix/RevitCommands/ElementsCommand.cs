/*
 * Revit external command that makes sure pipe types exist in the active document and then shows
 * the catalog window modally over Revit. On confirmation it hands the chosen family symbol to
 * InstancePlacer. The view model is built once in the static constructor. Catalog data is
 * therefore read from SQLite once per process, and selection and filter state carry over between
 * runs of the command.
 */
namespace JalvoTix.RevitCommands
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Helpers;
    using TaldaTor.Utils;
    using ViewModels;
    using Windows;

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ElementsCommand : IExternalCommand
    {
        private static ElementsViewModel viewModel;

        static ElementsCommand()
        {
            viewModel = new ElementsViewModel(
                new Models.ElementsDbContext(SQLiteConnectionHelper.Connection));
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Runs on every invocation, before the window opens, whether or not anything is placed
            // afterwards.
            this.InitializePipeTypes(commandData.Application.ActiveUIDocument.Document);

            var placer = new InstancePlacer(commandData.Application.ActiveUIDocument);

            // The loader is disposed only after the modal window has closed, so its resources stay
            // available for the whole dialog.
            using (new MaterialDesignLoader("JalvoTix;component/Resources/MDResources.xaml"))
            {
                var elementsWindow = new ElementsWindow();
                elementsWindow.SetRevitAsOwner(commandData.Application);

                elementsWindow.DataContext = viewModel;

                var dialogResult = elementsWindow.ShowDialog();
                // ShowDialog returns a nullable bool and only an explicit true leads to placement.
                // Closing or cancelling the window still ends with Succeeded.
                if (dialogResult.HasValue && dialogResult.Value == true)
                {
                    var selectedSymbol = viewModel.SelectedItem?.SelectedSymbol;
                    // A confirmed dialog with no selected item, or with an item that has no
                    // selected symbol, reports Cancelled instead of placing.
                    if (selectedSymbol == null)
                    {
                        return Result.Cancelled;
                    }

                    placer.Place(selectedSymbol);
                }
            }

            return Result.Succeeded;
        }

        private void InitializePipeTypes(Document document)
        {
            var initializer = new PipeTypesInitializer(document);
            initializer.EnsureTypesCreated();
        }
    }
}
