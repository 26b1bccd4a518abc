/*
 * Concrete installer that targets Revit 2021 and registers one external application in the add-in
 * manifest, handing its manifest and DLL file names to AddInInstallerBase through the overridden
 * getters.
 */
using Autodesk.RevitAddIns;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using TaldaTor.Utils;

namespace Installer
{
	/// <summary>
	/// RunInstaller(true) lets installer tools find and run this class during setup.
	/// </summary>
	[RunInstaller(true)]
	public class AddInInstaller : AddInInstallerBase
	{
		private IContainer components;

		public AddInInstaller()
		{
			InitializeComponent();
		}

		protected override RevitVersion GetTargetRevit()
		{
			return RevitVersion.Revit2021;
		}

		protected override string GetAddInFile()
		{
			return "JalvoTix.addin";
		}

		protected override string GetDllFile()
		{
			return "GarroRa.dll";
		}

		protected override IEnumerable<ApplicationInfo> GetApplications()
		{
			return new List<ApplicationInfo>
			{
				new ApplicationInfo("JalvoTix", "803F9BF4-7336-4419-B6F2-71B7DCEDBE92", "GarroRa.Application")
			};
		}

		protected override void Dispose(bool disposing)
		{
			// Releases the component container created in InitializeComponent before the base
			// cleanup.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
	}
}
