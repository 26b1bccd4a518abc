/*
 * Writes and removes a Revit add-in manifest during setup. Subclasses supply the target Revit
 * version, file names and application or command entries through the abstract and virtual getters.
 * After install, Init resolves those values and the installed Revit product, then CreateAddIn
 * saves a manifest pointing at the DLL beside the installer assembly into the current user's
 * add-in folder; a missing Revit or a false result triggers Rollback. Before uninstall, the
 * manifest file name is deleted from both the all-users and current-user add-in folders.
 */
using Autodesk.RevitAddIns;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using TaldaTor.Utils;
using System.Linq;
using System.Windows;

namespace Installer
{
	public abstract class AddInInstallerBase : System.Configuration.Install.Installer
	{
		protected abstract RevitVersion GetTargetRevit();

		protected abstract string GetAddInFile();

		protected abstract string GetDllFile();

		/// <summary>
		/// These properties stay unset until Init runs at the start of each install or uninstall
		/// hook.
		/// </summary>
		protected RevitVersion TargetRevit { get; private set; }

		protected RevitProduct TargetRevitProduct { get; private set; }

		protected string TargetRevitStr { get; private set; }

		protected string AddInFile { get; private set; }

		protected string DllFile { get; private set; }

		protected string TargetDir { get; private set; }

		protected string AddInPath
		{
			get
			{
				// Null when Init found no installed Revit of the target version.
				if (TargetRevitProduct != null)
				{
					return TargetRevitProduct.CurrentUserAddInFolder;
				}
				return null;
			}
		}

		protected string AddInFullName => Path.Combine(AddInPath, AddInFile);

		/// <summary>
		/// TargetDir is the installer assembly's folder, so manifest entries reference the DLL
		/// installed beside it.
		/// </summary>
		protected string DllFullName => Path.Combine(TargetDir, DllFile);

		protected override void OnAfterInstall(IDictionary savedState)
		{
			base.OnAfterInstall(savedState);
			// Init fills the target values that every following step reads.
			Init();
			if (TargetRevitProduct == null)
			{
				MessageBox.Show("Revit" + TargetRevitStr + " must be installed prior to addin!", "Error");
				Rollback(savedState);
			}
			else if (!CreateAddIn(savedState))
			{
				Rollback(savedState);
			}
		}

		protected override void OnBeforeUninstall(IDictionary savedState)
		{
			base.OnBeforeUninstall(savedState);
			// Uninstall needs the same target values as install, so Init runs here too.
			Init();
			if (!DeleteAddIn(savedState))
			{
				Rollback(savedState);
			}
		}

		/// <summary>
		/// Returning null or an empty sequence adds no entries of that kind to the manifest.
		/// </summary>
		protected virtual IEnumerable<ApplicationInfo> GetApplications()
		{
			return null;
		}

		protected virtual IEnumerable<CommandInfo> GetCommands()
		{
			return null;
		}

		protected virtual bool CreateAddIn(IDictionary savedState)
		{
			RevitAddInManifest revitAddInManifest = new RevitAddInManifest();
			// Applications are added before commands, and the manifest is saved even when both
			// lists are empty.
			FillApplications(revitAddInManifest);
			FillCommands(revitAddInManifest);
			revitAddInManifest.SaveAs(AddInFullName);
			return true;
		}

		protected virtual bool DeleteAddIn(IDictionary savedState)
		{
			if (TargetRevitProduct == null)
			{
				return true;
			}
			// Clears the file from both folders, although CreateAddIn writes only to the
			// current-user one.
			DeleteAddInFile(new DirectoryInfo(TargetRevitProduct.AllUsersAddInFolder));
			DeleteAddInFile(new DirectoryInfo(TargetRevitProduct.CurrentUserAddInFolder));
			return true;
		}

		protected void DeleteAddInFile(DirectoryInfo dir)
		{
			// AddInFile acts as a search pattern; only the first match is deleted, and a delete
			// error is swallowed so uninstall continues.
			FileInfo[] files = dir.GetFiles(AddInFile);
			if (files.Length != 0)
			{
				try
				{
					files[0].Delete();
				}
				catch
				{
					// ignored
				}
			}
		}

		private void FillCommands(RevitAddInManifest manifest)
		{
			IEnumerable<CommandInfo> commands = GetCommands();
			if (commands == null || commands.Count() == 0)
			{
				return;
			}
			foreach (var info in commands)
			{
				manifest.AddInCommands.Add(GetCommand(info));
			}
		}

		private void FillApplications(RevitAddInManifest manifest)
		{
			IEnumerable<ApplicationInfo> applications = GetApplications();
			if (applications == null || applications.Count() == 0)
			{
				return;
			}
			foreach (ApplicationInfo info in applications)
			{
				manifest.AddInApplications.Add(GetApplication(info));
			}
		}

		private RevitAddInApplication GetApplication(ApplicationInfo info)
		{
			// Guid.Parse throws FormatException for a malformed GUID string; ProductVersion is
			// stamped with the shared "2.0.1" constant.
			return new RevitAddInApplication(info.Name, DllFullName, System.Guid.Parse(info.Guid), info.ClassName, info.VendorId)
			{
				VendorDescription = info.VendorDescription,
				ProductVersion = Version.AssemblyVersion
			};
		}

		private RevitAddInCommand GetCommand(CommandInfo info)
		{
			RevitAddInCommand revitAddInCommand = new RevitAddInCommand(DllFullName, System.Guid.Parse(info.Guid), info.ClassName, info.VendorId)
			{
				Text = info.Text,
				VisibilityMode = info.VisibilityMode
			};
			revitAddInCommand.VendorDescription = info.VendorDescription;
			revitAddInCommand.ProductVersion = Version.AssemblyVersion;
			return revitAddInCommand;
		}

		private void Init()
		{
			// The assemblypath context parameter holds the installer assembly's path; its folder
			// becomes TargetDir.
			TargetDir = Path.GetDirectoryName(Context.Parameters["assemblypath"]);
			// TargetRevit must be set first because InitTargetRevitStr and GetTargetRevitProduct
			// both read it.
			TargetRevit = GetTargetRevit();
			InitTargetRevitStr();
			TargetRevitProduct = GetTargetRevitProduct();
			DllFile = GetDllFile();
			AddInFile = GetAddInFile();
		}

		private RevitProduct GetTargetRevitProduct() 
			=> RevitProductUtility.GetAllInstalledRevitProducts().FirstOrDefault(i => i.Version == TargetRevit);
        	

		private void InitTargetRevitStr()
		{
			// Values at or below zero get an empty suffix, so the error message reads "Revit must
			// be installed...".
			if (TargetRevit <= 0)
			{
				TargetRevitStr = "";
				return;
			}
			// Removes the first five characters of the enum name: Revit2021 gives " 2021", making
			// the message "Revit 2021 must be installed...".
			TargetRevitStr = " " + TargetRevit.ToString().Remove(0, 5);
		}

		/// <summary>
		/// Shared data for one manifest entry; the vendor fields have defaults that callers may
		/// override after construction.
		/// </summary>
		protected abstract class AddInItemInfo
		{
			public string Guid { get; }

			public string ClassName { get; }

			public string VendorDescription { get; set; } = "TaldaTor, www.taldator.example";


            public string VendorId { get; set; } = "KART";

            public AddInItemInfo(string guid, string className)
			{
				Guid = guid;
				ClassName = className;
			}
		}

		protected class ApplicationInfo : AddInItemInfo
		{
			public string Name { get; }

			public ApplicationInfo(string name, string guid, string className)
				: base(guid, className)
			{
				Name = name;
			}
		}

		protected class CommandInfo : AddInItemInfo
		{
			public string Text { get; }

			/// <summary>
			/// Commands are always visible unless the caller sets another mode.
			/// </summary>
			public VisibilityMode VisibilityMode { get; set; } = VisibilityMode.AlwaysVisible;


            public CommandInfo(string text, string guid, string className)
				: base(guid, className)
			{
				Text = text;
			}
		}
	}
}
