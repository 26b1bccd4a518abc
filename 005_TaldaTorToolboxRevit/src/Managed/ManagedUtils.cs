using System;
using System.IO;
using System.Reflection;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Provides managed container support functions
    /// </summary>
    public static class ManagedUtils {
        /// <summary>
        /// Returns a path to the assembly that is currently executing (includes file name)
        /// </summary>
        /// <returns>Path to the executing assembly</returns>
        public static string GetAssemblyLocation() => GetAssemblyLocation(Assembly.GetCallingAssembly());

        /// <summary>
        /// Returns a path to the assembly (includes file name)
        /// </summary>
        /// <param name="assembly">Assembly to extract path of</param>
        /// <returns>Path to the assembly</returns>
        public static string GetAssemblyLocation(Assembly assembly) {
            if (assembly == null) {
                throw new ArgumentNullException(nameof(assembly));
            }

            // The zero size only fetches the shared manager; the size set earlier for reloading
            // stays, as the manager keeps the largest.
            return ContainerOrchestrator.GetInstance()
                .GetRuntimeManager(0)
                .GetOriginalPath(assembly.Location);
        }

        /// <summary>
        /// Returns the path to the directory where assembly that is currently executing is located on
        /// </summary>
        /// <returns>Full path to the directory</returns>
        public static string GetAssemblyDirectory() => GetAssemblyDirectory(Assembly.GetCallingAssembly());

        /// <summary>
        /// Returns the path to the directory where provided assembly is located on
        /// </summary>
        /// <param name="assembly">Assembly to extract directory of</param>
        /// <returns>Full path to the directory</returns>
        public static string GetAssemblyDirectory(Assembly assembly) {
            if (assembly == null) {
                throw new ArgumentNullException(nameof(assembly));
            }

            return new FileInfo(GetAssemblyLocation(assembly)).DirectoryName;
        }

        /// <summary>
        /// Tries to resolve assembly path by its name
        /// </summary>
        /// <param name="location">Current container location</param>
        /// <param name="name">The name of the assembly to resolve</param>
        /// <returns>Resolved path</returns>
        internal static string GetAssemblyPath(string location, string name) {
            name = name.Trim();
            name = name.Let(it => {
                var index = it.IndexOf(",", StringComparison.InvariantCulture);
                if (index <= 0) return it;
                return it.Substring(0, index);
            });
            // Rooted names keep their own directory; relative ones are placed under the container
            // location.
            if (!Path.IsPathRooted(name)) {
                name = Path.Combine(location, name);
            }

            // The suffix check ignores case, so "Foo.DLL" is kept as given.
            if (!name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) {
                return $"{name}.dll";
            }

            return name;
        }

        /// <summary>
        /// Unwraps wrappers so a wrapped and an unwrapped descriptor report the same type.
        /// </summary>
        internal static System.Type GetDescriptorType(this IManagedObject descriptor) {
            switch (descriptor) {
                case ManagedObjectWrapper wrapper:
                    return wrapper.DescriptorType;
                default:
                    return descriptor.GetType();
            }
        }
    }
}
