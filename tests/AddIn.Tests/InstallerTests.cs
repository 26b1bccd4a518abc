/*
 * Runs AddInInstaller's install and uninstall hooks against Revit 2021 add-in folders under a
 * temporary root. The constructor points RevitProductUtility's root variable at that root and
 * gives the installer a Context whose assemblypath is the installer assembly. Dispose clears the
 * variable and deletes the root. Which of the two folders a test creates decides whether Revit
 * 2021 counts as present: the last test creates only the current-user folder and expects its
 * manifest to be left in place.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Xml.Linq;
using Autodesk.RevitAddIns;
using Installer;
using Xunit;

namespace AddIn.Tests
{
    /// <summary>Reaches the installer as InstallUtil does: a Context with the assemblypath, then its hooks.</summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "addins-" + Guid.NewGuid());
        private readonly string allUsers;
        private readonly string currentUser;
        private readonly TestInstaller installer = new TestInstaller();

        public InstallerTests()
        {
            // The variable is process-wide, and the assembly-wide DisableTestParallelization keeps
            // tests from overlapping on it.
            Environment.SetEnvironmentVariable(RevitProductUtility.RootVariable, root);
            allUsers = Path.Combine(root, "CommonApplicationData", "Autodesk", "Revit", "Addins", "2021");
            currentUser = Path.Combine(root, "ApplicationData", "Autodesk", "Revit", "Addins", "2021");
            installer.Context = new InstallContext();
            // The installer's folder comes from this path, which is why GarroRa.dll is expected
            // beside the installer assembly.
            installer.Context.Parameters["assemblypath"] = typeof(AddInInstaller).Assembly.Location;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(RevitProductUtility.RootVariable, null);
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void InstallWritesTheManifestForGarroRaBesideTheInstaller()
        {
            Directory.CreateDirectory(allUsers);
            Directory.CreateDirectory(currentUser);

            // The uninstall hook runs first, on folders with no manifest, and CreateAddIn must
            // then report success.
            installer.Uninstall();
            Assert.True(installer.Create());

            // The manifest is expected in the current-user folder, with exactly one AddIn element.
            var addIn = Assert.Single(XDocument.Load(Path.Combine(currentUser, "JalvoTix.addin")).Root.Elements("AddIn"));
            Assert.Equal("Application", (string) addIn.Attribute("Type"));
            Assert.Equal("JalvoTix", (string) addIn.Element("Name"));
            var folder = Path.GetDirectoryName(typeof(AddInInstaller).Assembly.Location);
            Assert.Equal(Path.Combine(folder, "GarroRa.dll"), (string) addIn.Element("Assembly"));
            Assert.Equal("803F9BF4-7336-4419-B6F2-71B7DCEDBE92", (string) addIn.Element("AddInId"));
            Assert.Equal("GarroRa.Application", (string) addIn.Element("FullClassName"));
            Assert.Equal("KART", (string) addIn.Element("VendorId"));
            Assert.Equal("TaldaTor, www.taldator.example", (string) addIn.Element("VendorDescription"));
            Assert.Equal("2.0.1", (string) addIn.Element("ProductVersion"));
        }

        [Fact]
        public void UninstallRemovesTheManifestFromBothFolders()
        {
            foreach (var folder in new[] { allUsers, currentUser })
            {
                Directory.CreateDirectory(folder);
                // Any content serves here, since the test only checks that the files are gone.
                File.WriteAllText(Path.Combine(folder, "JalvoTix.addin"), "<RevitAddIns />");
            }

            installer.Uninstall();

            Assert.False(File.Exists(Path.Combine(allUsers, "JalvoTix.addin")));
            Assert.False(File.Exists(Path.Combine(currentUser, "JalvoTix.addin")));
        }

        [Fact]
        public void UninstallWithoutRevit2021SucceedsAndRemovesNothing()
        {
            Directory.CreateDirectory(currentUser);
            File.WriteAllText(Path.Combine(currentUser, "JalvoTix.addin"), "<RevitAddIns />");

            installer.Uninstall();

            Assert.True(File.Exists(Path.Combine(currentUser, "JalvoTix.addin")));
        }

        private sealed class TestInstaller : AddInInstaller
        {
            /// <summary>
            /// These expose the protected hooks, each given an empty Hashtable as its saved state.
            /// </summary>
            public void Uninstall() => OnBeforeUninstall(new Hashtable());

            public bool Create() => CreateAddIn(new Hashtable());
        }
    }
}
