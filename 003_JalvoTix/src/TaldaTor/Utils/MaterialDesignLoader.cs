using System;
using System.Windows;
using System.Linq;
using System.IO;
using System.Reflection;

namespace TaldaTor.Utils
{
	/// <summary>
	/// Loads the Material Design resources and resolves their assemblies from the add-in folder
	/// while this object is alive. Disposing it removes the resolver.
	/// </summary>
	public class MaterialDesignLoader: IDisposable
	{
		private static string ExecutingPath { get => Assembly.GetExecutingAssembly().Location; }

		public
		MaterialDesignLoader(string resourcesURI = "JalvoTix;component/Resources/MDResources.xaml")
		{
			AppDomain.CurrentDomain.AssemblyResolve += LoadMaterialDesign;
			EnsureResourcesLoaded(resourcesURI);
		}
		
		private void EnsureResourcesLoaded(string resourcesURI)
		{
			// Revit has no WPF Application, so one is created to host merged resources. Explicit
			// shutdown stops it from closing when a window closes.
			if (Application.Current == null)
			try
				{
					var app = new Application() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
					var res = Application.LoadComponent(new Uri(resourcesURI, UriKind.Relative)) as ResourceDictionary;
					Application.Current.Resources.MergedDictionaries.Add(res);	
				}
				catch { }
		}
		
		private static Assembly LoadMaterialDesign(object sender, ResolveEventArgs args)
		{
			string GetAssemblyName(string fullName)
			{
				var name = fullName.Substring(0, fullName.IndexOf(','));
				// Satellite ".resources" requests are left to the default loader, and null means
				// "not found".
				return name.EndsWith(".resources") ? null : name;
			}

			// We're using a custom assembly loader in this project because the Material Design package is designed as a Nuget
			// that registers its own assembly loader. We don't want to use their loader because it could interfere with Revit's
			// own assembly loading system and make our add-in unstable.
			if (ExecutingPath == null)
			{
				return null;
			}

			var name = GetAssemblyName(args.Name);
			if (name == null) return null;


			// Iterate over all the assemblies in the folder, tyring to find a match
			foreach (var assembly in new FileInfo(ExecutingPath).Directory.EnumerateFiles()
				.Where(file => file.Name.EndsWith(".dll") || file.Name.EndsWith(".exe"))
				.Select(file => Assembly.LoadFrom(file.FullName)))
			{
				var assemblyName = GetAssemblyName(assembly.FullName);
				try
				{
					if (assemblyName == name) return assembly;
				}
				catch (Exception) { }
			}

			return null;
		}
		void IDisposable.Dispose()
		{
			AppDomain.CurrentDomain.AssemblyResolve -= LoadMaterialDesign;
		}
	}
}
