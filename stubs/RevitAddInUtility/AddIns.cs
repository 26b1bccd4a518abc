// Stand-in for Revit's RevitAddInUtility.dll: installed Revit versions found from their add-in
// folders, and .addin manifests written and read in Revit's XML. Not Revit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.RevitAddIns
{
    public enum RevitVersion { Unknown = 0, Revit2019, Revit2020, Revit2021, Revit2022 }

    public enum VisibilityMode { AlwaysVisible, NotVisibleInProject, NotVisibleInFamily, NotVisibleWhenNoActiveDocument }

    public class RevitProduct
    {
        internal RevitProduct(RevitVersion version, string allUsersAddInFolder, string currentUserAddInFolder)
        {
            Version = version;
            AllUsersAddInFolder = allUsersAddInFolder;
            CurrentUserAddInFolder = currentUserAddInFolder;
        }

        public RevitVersion Version { get; }

        public string AllUsersAddInFolder { get; }

        public string CurrentUserAddInFolder { get; }
    }

    public static class RevitProductUtility
    {
        /// <summary>Moves both add-in roots (all users, current user) under this folder.</summary>
        public const string RootVariable = "REVIT_ADDINS_ROOT";

        /// <summary>
        /// A version counts as installed when its all-users add-in folder exists:
        /// &lt;CommonApplicationData&gt;/Autodesk/Revit/Addins/2021, and for the current user the same
        /// under ApplicationData.
        /// </summary>
        public static List<RevitProduct> GetAllInstalledRevitProducts()
        {
            var root = Environment.GetEnvironmentVariable(RootVariable);
            string allUsers = string.IsNullOrEmpty(root)
                ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                : Path.Combine(root, "CommonApplicationData");
            string currentUser = string.IsNullOrEmpty(root)
                ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                : Path.Combine(root, "ApplicationData");
            return Enum.GetValues(typeof(RevitVersion)).Cast<RevitVersion>()
                .Where(it => it != RevitVersion.Unknown)
                .Select(it => new RevitProduct(it, AddInFolder(allUsers, it), AddInFolder(currentUser, it)))
                .Where(it => Directory.Exists(it.AllUsersAddInFolder))
                .ToList();
        }

        private static string AddInFolder(string root, RevitVersion version) =>
            Path.Combine(root, "Autodesk", "Revit", "Addins", version.ToString().Substring("Revit".Length));
    }

    public abstract class RevitAddInItem
    {
        protected RevitAddInItem(string assemblyName, Guid addInId, string fullClassName, string vendorId)
        {
            AssemblyName = assemblyName;
            AddInId = addInId;
            FullClassName = fullClassName;
            VendorId = vendorId;
        }

        public string AssemblyName { get; set; }

        public Guid AddInId { get; set; }

        public string FullClassName { get; set; }

        public string VendorId { get; set; }

        public string VendorDescription { get; set; }

        public string ProductVersion { get; set; }
    }

    public class RevitAddInApplication : RevitAddInItem
    {
        public RevitAddInApplication(string name, string assemblyName, Guid addInId, string fullClassName, string vendorId)
            : base(assemblyName, addInId, fullClassName, vendorId)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public class RevitAddInCommand : RevitAddInItem
    {
        public RevitAddInCommand(string assemblyName, Guid addInId, string fullClassName, string vendorId)
            : base(assemblyName, addInId, fullClassName, vendorId)
        {
        }

        public string Text { get; set; }

        public VisibilityMode VisibilityMode { get; set; }
    }

    public class RevitAddInManifest
    {
        public List<RevitAddInApplication> AddInApplications { get; } = new List<RevitAddInApplication>();

        public List<RevitAddInCommand> AddInCommands { get; } = new List<RevitAddInCommand>();

        /// <summary>
        /// Writes Revit's .addin XML: RevitAddIns with one AddIn element an entry, Type
        /// "Application" (Name) or "Command" (Text, VisibilityMode).
        /// </summary>
        public void SaveAs(string manifestFileFullName)
        {
            var root = new XElement("RevitAddIns",
                AddInApplications.Select(it => Item("Application", it, new XElement("Name", it.Name))),
                AddInCommands.Select(it => Item("Command", it, new XElement("Text", it.Text),
                    new XElement("VisibilityMode", it.VisibilityMode))));
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(manifestFileFullName);
        }

        private static XElement Item(string type, RevitAddInItem item, params XElement[] own) =>
            new XElement("AddIn", new XAttribute("Type", type), own,
                new XElement("Assembly", item.AssemblyName),
                new XElement("AddInId", item.AddInId.ToString().ToUpperInvariant()),
                new XElement("FullClassName", item.FullClassName),
                new XElement("VendorId", item.VendorId),
                item.VendorDescription == null ? null : new XElement("VendorDescription", item.VendorDescription),
                item.ProductVersion == null ? null : new XElement("ProductVersion", item.ProductVersion));
    }

    public static class AddInManifestUtility
    {
        /// <summary>Reads a manifest that SaveAs wrote, or Revit's own.</summary>
        public static RevitAddInManifest GetRevitAddInManifest(string manifestFileFullName)
        {
            var manifest = new RevitAddInManifest();
            foreach (var it in XDocument.Load(manifestFileFullName).Root.Elements("AddIn"))
            {
                string Value(string name) => (string) it.Element(name);
                var id = Guid.Parse(Value("AddInId"));
                RevitAddInItem item;
                if ((string) it.Attribute("Type") == "Application")
                {
                    var application = new RevitAddInApplication(Value("Name"), Value("Assembly"), id, Value("FullClassName"), Value("VendorId"));
                    manifest.AddInApplications.Add(application);
                    item = application;
                }
                else
                {
                    var command = new RevitAddInCommand(Value("Assembly"), id, Value("FullClassName"), Value("VendorId")) { Text = Value("Text") };
                    manifest.AddInCommands.Add(command);
                    item = command;
                }

                item.VendorDescription = Value("VendorDescription");
                item.ProductVersion = Value("ProductVersion");
            }

            return manifest;
        }
    }
}
