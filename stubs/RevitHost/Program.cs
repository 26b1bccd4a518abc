// Stand-in for the host program, Revit 2021: it does Revit's part in starting the add-ins and no
// more. It reads the .addin manifests of the Revit 2021 add-in folders, starts each application,
// opens the project file given to it as the active document, runs each push button's class (or
// the one named), prints the results and shuts the applications down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.RevitAddIns;

namespace RevitHost
{
    /// <summary>
    /// Main shares one UIControlledApplication between startup, the push-button pass and shutdown.
    /// The buttons it runs are read back from the panels the applications registered on it, and any
    /// exception or Failed result gives exit code 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RevitHost <project.rvt> [push button class]");
                return 2;
            }

            var product = RevitProductUtility.GetAllInstalledRevitProducts().FirstOrDefault(it => it.Version == RevitVersion.Revit2021);
            if (product == null)
            {
                Console.Error.WriteLine("Revit 2021 has no add-in folder");
                return 2;
            }

            bool failed = false;
            var application = new Autodesk.Revit.ApplicationServices.Application();
            var controlled = new UIControlledApplication(application);
            var started = new List<(string name, IExternalApplication instance)>();
            var entries = new[] { product.AllUsersAddInFolder, product.CurrentUserAddInFolder }
                .Where(Directory.Exists)
                .SelectMany(it => Directory.GetFiles(it, "*.addin"))
                .SelectMany(it => AddInManifestUtility.GetRevitAddInManifest(it).AddInApplications);
            // Only a manifest's AddInApplications entries are started here, unlike Revit, which
            // also registers the external commands that a manifest lists as Command entries.
            foreach (var entry in entries)
            {
                Console.WriteLine($"{entry.Name}: starting {entry.FullClassName} from {entry.AssemblyName}");
                try
                {
                    var instance = (IExternalApplication) Assembly.LoadFrom(entry.AssemblyName).CreateInstance(entry.FullClassName, false);
                    Console.WriteLine($"{entry.Name}: OnStartup {instance.OnStartup(controlled)}");
                    started.Add((entry.Name, instance));
                }
                catch (Exception exception)
                {
                    failed = true;
                    Console.WriteLine($"{entry.Name}: failed to start: {exception}");
                }
            }

            var ui = new UIApplication(application);
            ui.ActiveUIDocument = new UIDocument(ui, application.OpenDocumentFile(args[0]));
            var buttons = controlled.GetRibbonPanels().SelectMany(it => it.GetItems()).OfType<PushButton>()
                .Where(it => args.Length < 2 || it.ClassName == args[1]);
            foreach (var button in buttons)
            {
                try
                {
                    var command = (IExternalCommand) Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName, false);
                    string message = null;
                    var result = command.Execute(new ExternalCommandData(ui), ref message, new ElementSet());
                    Console.WriteLine($"{button.Name}: {result} {message}");
                    failed |= result == Result.Failed;
                }
                catch (Exception exception)
                {
                    failed = true;
                    Console.WriteLine($"{button.Name}: failed: {exception}");
                }
            }

            foreach (var (name, instance) in started)
            {
                Console.WriteLine($"{name}: OnShutdown {instance.OnShutdown(controlled)}");
            }

            return failed ? 1 : 0;
        }
    }
}
