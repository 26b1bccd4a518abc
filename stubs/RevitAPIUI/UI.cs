// Stand-in for Revit's RevitAPIUI.dll: the add-in's entry interfaces, the ribbon, the UI document
// with instance placement by clicks, and TaskDialog on standard output. Not Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }

        public ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument { get; set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    public class UIDocument
    {
        public UIDocument(UIApplication application, Document document)
        {
            Application = application;
            Document = document;
        }

        public UIApplication Application { get; }

        public Document Document { get; }

        /// <summary>Set by the stand-in's driver: how many clicks the user makes before Escape.</summary>
        public int PlacementClicks { get; set; } = 1;

        /// <summary>
        /// Places one instance per click, each in its own transaction, then ends as Revit does when
        /// the user presses Escape: it throws. Refused while a transaction is open.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (Document.IsModifiable)
            {
                throw new InvalidOperationException("Placement can't be prompted while a transaction is open");
            }

            for (int click = 0; click < PlacementClicks; click++)
            {
                using (var transaction = new Transaction(Document, "Place instance"))
                {
                    transaction.Start();
                    Document.Create.NewFamilyInstance(new XYZ(click, 0, 0), familySymbol, StructuralType.NonStructural);
                    transaction.Commit();
                }
            }

            throw new Exceptions.OperationCanceledException("The user aborted the pick operation");
        }
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public UIControlledApplication(ApplicationServices.Application application) { }

        /// <summary>Throws for a name already used, as Revit does.</summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (panels.Any(it => it.Name == panelName))
            {
                throw new ArgumentException($"Panel {panelName} already exists");
            }

            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => panels.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var button = (PushButtonData) itemData;
            var item = new PushButton(button.Name, button.Text, button.AssemblyName, button.ClassName);
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }

        public string Text { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public ImageSource LargeImage { get; set; }

        public ImageSource Image { get; set; }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(string name, string itemText)
        {
            Name = name;
            ItemText = itemText;
        }

        public string Name { get; }

        public string ItemText { get; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Close = 8 }

    public class TaskDialog
    {
        /// <summary>The stand-in shows the dialog on standard output.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine($"[{title}] {mainInstruction}");
            return TaskDialogResult.Close;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face }
}
