/*
 * Tests pipe-type setup, family placement and the add-in host's start against an in-process Revit
 * API, reading results from the model and from the console. The constructor redirects Console.Out
 * into a StringWriter and Dispose restores it, so the messages that the code under test prints can
 * be asserted. Placement tests first write a family file and a catalogue entry beside the
 * assemblies through Size. They then place that size in a new project whose PlacementClicks sets
 * how many instances one Place call adds.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using JalvoTix.Helpers;
using Xunit;

namespace AddIn.Tests
{
    /// <summary>Jobs 6 and 7, and the add-in's start, on the Revit stand-in.</summary>
    public class PlacementTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so documents opened in one test never
        /// show in another test's Documents list.
        /// </summary>
        private readonly Application application = new Application();
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Captured before the constructor swaps the output, so Dispose can put the real console
        /// back.
        /// </summary>
        private readonly TextWriter console = Console.Out;

        public PlacementTests() => Console.SetOut(output);

        public void Dispose() => Console.SetOut(console);

        /// <summary>
        /// The GUID prefix keeps temporary files apart; name carries the extension, such as ".rvt".
        /// </summary>
        private static string Write(string name, string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            File.WriteAllText(path, text);
            return path;
        }

        private static string[] PipeTypes(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(PipeType)).Select(it => it.Name).ToArray();

        [Fact]
        public void MissingPipeTypesAreCopiedFromTheTemplateBesideTheAssembly()
        {
            // The project already holds one of the default pipe types and its PE-Xa segment, plus
            // an unrelated type named Other.
            var project = application.OpenDocumentFile(Write(".rvt", "<Project><PipeSegment Name='PE-Xa'/>" +
                "<PipeType Name='Труба из сшитого полиэтилена NORRIRA Pex-a_Красная' Segment='PE-Xa'/><PipeType Name='Other'/></Project>"));

            Assert.True(new PipeTypesInitializer(project).EnsureTypesCreated());

            var template = application.OpenDocumentFile(Path.Combine(Catalogue.Folder, "DefaultPipeTypes.rvt"));
            // The project ends with every template type plus Other: the template's six plus Other
            // gives seven, so the type that was already present is not duplicated.
            Assert.Subset(PipeTypes(project).ToHashSet(), PipeTypes(template).ToHashSet());
            Assert.Equal(7, PipeTypes(project).Length);
            // The existing segment is reused rather than copied a second time.
            Assert.Single(new FilteredElementCollector(project).OfClass(typeof(PipeSegment)).Where(it => it.Name == "PE-Xa"));
            // The template stays open after copying, listed after the project it was opened for.
            Assert.Equal(new[] { project, template }, application.Documents);
            // The message counts five added types, one fewer than the template's six, because one
            // was already present.
            Assert.Contains("Были добавлены 5 типа трубопроводов:\nТруба из сшитого полиэтилена NORRIRA Pex-a_Черная", output.ToString());
            Assert.DoesNotContain("Warning", output.ToString());
        }

        [Fact]
        public void WithAllSixTypesNoTemplateIsOpened()
        {
            // The template itself holds all six types, so nothing is missing.
            var project = application.OpenDocumentFile(Path.Combine(Catalogue.Folder, "DefaultPipeTypes.rvt"));

            Assert.True(new PipeTypesInitializer(project).EnsureTypesCreated());

            // No second document was opened and nothing was printed.
            Assert.Single(application.Documents);
            Assert.Equal("", output.ToString());
        }

        [Fact]
        public void WithoutTheTemplateTheDialogSaysSoAndTheResultIsFalse()
        {
            var template = Path.Combine(Catalogue.Folder, "DefaultPipeTypes.rvt");
            // Moving the file away makes the template unopenable; the finally moves it back even
            // when the call throws, so later tests still find it.
            File.Move(template, template + ".away");
            try
            {
                // A new empty project lacks every type, so the initializer has to reach for the
                // template.
                Assert.False(new PipeTypesInitializer(application.NewProjectDocument(UnitSystem.Metric)).EnsureTypesCreated());
            }
            finally
            {
                File.Move(template + ".away", template);
            }

            Assert.Contains("Не удалось открыть шаблон документа с типами трубопроводов.", output.ToString());
        }

        /// <summary>A catalogue size of family Valve, whose Families/Valve.rfa lies beside JalvoTix.dll.</summary>
        private static JalvoTix.Models.NORRIRAFamilySymbol Size(string family = "Valve", bool absentParameter = false)
        {
            // Overwrites Families/Valve.rfa on each call: one DN20 type with integer, double
            // (millimetres), string and nested-family-type parameters, the last offering two
            // Handle options.
            Directory.CreateDirectory(Path.Combine(Catalogue.Folder, "Families"));
            File.WriteAllText(Path.Combine(Catalogue.Folder, "Families", "Valve.rfa"), "<Family Category='OST_PipeAccessory'><Type Name='DN20'/>" +
                "<Parameter Name='Count' Storage='Integer'/><Parameter Name='Length' Storage='Double' Unit='DUT_MILLIMETERS'/>" +
                "<Parameter Name='Mark' Storage='String'/><Parameter Name='Handle' Storage='ElementId' FamilyType='true'>" +
                "<Option Family='Handle' Type='Red'/><Option Family='Handle' Type='Blue'/></Parameter></Family>");
            // The using block ends before Load reads the catalogue back.
            using (var catalogue = new Catalogue())
            {
                // family names the file that placement looks for as Families/<family>.rfa;
                // "Absent" names no file.
                var symbol = catalogue.Symbol("Клапаны", "Клапан", family, "DN20");
                catalogue.Parameter(symbol, "Count", 2, initialValue: "3");
                catalogue.Parameter(symbol, "Length", 4, initialValue: "25");
                catalogue.Parameter(symbol, "Mark", 3, initialValue: "M-1");
                // The value joins family and type with '#', which placement resolves to the Blue
                // option of Handle.
                catalogue.Parameter(symbol, "Handle", 5, initialValue: "Handle#Blue");
                if (absentParameter)
                {
                    catalogue.Parameter(symbol, "Absent", 3, initialValue: "x");
                }
            }

            // Reads the catalogue back and returns the symbol of its selected item.
            return Catalogue.Load().SelectedItem.SelectedSymbol;
        }

        private UIDocument Project(int clicks)
        {
            var ui = new UIApplication(application);
            // PlacementClicks equals the number of instances one Place call creates in the tests
            // below.
            return new UIDocument(ui, application.NewProjectDocument(UnitSystem.Metric)) { PlacementClicks = clicks };
        }

        private static FamilyInstance[] Instances(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();

        [SQLiteFact]
        public void TheChosenSizeIsLoadedPlacedAndGivenTheCatalogueValues()
        {
            var project = Project(2);

            Assert.True(new InstancePlacer(project).Place(Size()));

            var instances = Instances(project.Document);
            Assert.Equal(2, instances.Length);
            // Placing activates the symbol.
            Assert.True(instances[0].Symbol.IsActive);
            foreach (var instance in instances)
            {
                Assert.Equal(3, instance.LookupParameter("Count").AsInteger());
                // 25 mm becomes 25 / 304.8 ≈ 0.082 feet in internal units, compared to three
                // decimals.
                Assert.Equal(0.082, instance.LookupParameter("Length").AsDouble(), 3);
                Assert.Equal("M-1", instance.LookupParameter("Mark").AsString());
                // The ElementId parameter holds the nested family type chosen by "Handle#Blue".
                var handle = (NestedFamilyTypeReference) project.Document.GetElement(instance.LookupParameter("Handle").AsElementId());
                Assert.Equal("Blue", handle.TypeName);
            }

            // One more click adds one instance to the two already there, and the loaded family is
            // reused, so there is still one Family.
            project.PlacementClicks = 1;
            Assert.True(new InstancePlacer(project).Place(Size()));
            Assert.Equal(3, Instances(project.Document).Length);
            Assert.Single(new FilteredElementCollector(project.Document).OfClass(typeof(Family)));
            // An empty console means neither placement printed a warning.
            Assert.Equal("", output.ToString());
        }

        [SQLiteFact]
        public void AParameterTheFamilyLacksGivesTheWarningWhileTheOthersAreSet()
        {
            var project = Project(1);

            Assert.True(new InstancePlacer(project).Place(Size(absentParameter: true)));

            // Count still receives 3 even though "Absent" could not be applied.
            Assert.Equal(3, Instances(project.Document).Single().LookupParameter("Count").AsInteger());
            Assert.Contains("Не удалось применить некоторые параметры.", output.ToString());
        }

        [SQLiteFact]
        public void AFamilyWithoutItsFileIsRefused()
        {
            // Placement throws FileNotFoundException, since no Families/Absent.rfa exists.
            Assert.Throws<FileNotFoundException>(() => new InstancePlacer(Project(1)).Place(Size("Absent")));
        }

        [Fact]
        public void TheHostStartsGarroRaFromItsManifest()
        {
            // A throwaway root holding a manifest in
            // CommonApplicationData/Autodesk/Revit/Addins/2021 that points at the add-in assembly
            // in Catalogue.Folder.
            var root = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid());
            var folder = Directory.CreateDirectory(Path.Combine(root, "CommonApplicationData", "Autodesk", "Revit", "Addins", "2021")).FullName;
            File.WriteAllText(Path.Combine(folder, "JalvoTix.addin"), "<RevitAddIns><AddIn Type='Application'><Name>JalvoTix</Name>" +
                $"<Assembly>{Path.Combine(Catalogue.Folder, "GarroRa.dll")}</Assembly><AddInId>803F9BF4-7336-4419-B6F2-71B7DCEDBE92</AddInId>" +
                "<FullClassName>GarroRa.Application</FullClassName><VendorId>KART</VendorId></AddIn></RevitAddIns>");
            // Points the host's add-in lookup at this root; the finally clears the variable and
            // deletes the folder, so neither leaks into later tests.
            Environment.SetEnvironmentVariable(Autodesk.RevitAddIns.RevitProductUtility.RootVariable, root);
            try
            {
                // The template path is passed as the host's only argument.
                RevitHost.Program.Main(new[] { Path.Combine(Catalogue.Folder, "DefaultPipeTypes.rvt") });
            }
            finally
            {
                Environment.SetEnvironmentVariable(Autodesk.RevitAddIns.RevitProductUtility.RootVariable, null);
                Directory.Delete(root, true);
            }

            // Under Mono GarroRa's start stops at its WPF (the ribbon icons); with WPF it succeeds.
            Assert.Matches("JalvoTix: (OnStartup Succeeded|failed to start: (.|\n)*GarroRa.Application.Startup)", output.ToString());
        }
    }
}
