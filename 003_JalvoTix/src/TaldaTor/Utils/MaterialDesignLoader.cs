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

		private static bool resourcesMerged;

		public MaterialDesignLoader(string resourcesURI = "JalvoTix;component/Resources/MDResources.xaml")
		{
			AppDomain.CurrentDomain.AssemblyResolve += LoadMaterialDesign;
			EnsureResourcesLoaded(resourcesURI);
		}
		
		private void EnsureResourcesLoaded(string resourcesURI)
		{
			// Revit has no WPF Application, so one is created to host merged resources. Explicit
			// shutdown stops it from closing when a window closes. An Application that already
			// exists gets the resources too; either way they are merged once.
			if (!resourcesMerged)
			try
				{
					if (Application.Current == null)
						new Application() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
					var res = Application.LoadComponent(new Uri(resourcesURI, UriKind.Relative)) as ResourceDictionary;
					Application.Current.Resources.MergedDictionaries.Add(res);	
					resourcesMerged = true;
				}
				catch { }
		}
		
		private static Assembly LoadMaterialDesign(object sender, ResolveEventArgs args)
		{
			string GetAssemblyName(string fullName)
			{
				var index = fullName.IndexOf(',');
				var name = index < 0 ? fullName : fullName.Substring(0, index);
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


			// Iterate over all the assemblies in the folder, tyring to find a match; a file that is
			// not an assembly, such as a native library, is skipped
			foreach (var file in new FileInfo(ExecutingPath).Directory.EnumerateFiles()
				.Where(file => file.Name.EndsWith(".dll") || file.Name.EndsWith(".exe")))
			{
				try
				{
					var assembly = Assembly.LoadFrom(file.FullName);
					var assemblyName = GetAssemblyName(assembly.FullName);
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
