/*
 * Holds the currently loaded assembly for one path plus per-descriptor singleton instances tied to
 * it. ReloadAssembly asks the subclass whether to reload and where to load from, then loads and
 * fully resolves the new assembly. It lets the subclass record its state, and only then swaps the
 * assembly in and drops the singletons. FindType reads from whichever assembly is current.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TaldaTor.Toolbox.Revit.Managed
{
    internal abstract class AssemblyWrapper
    {
        public abstract bool CheckReloadingRequired();

        protected string Path { get; }

        protected Assembly Assembly { get; private set; }

        protected AssemblyWrapper(string path)
        {
            Path = path;
        }

        public void ReloadAssembly()
        {
            if (!AllowReloading())
            {
                return;
            }

            string runtimePath = GetRuntimeAssemblyPath();

            Assembly runtimeAssembly;
            try
            {
                runtimeAssembly = Assembly.LoadFile(runtimePath);
            }
            catch (Exception exception)
            {
                string error = $"Failed to load assembly [{Path}]";

                if (runtimePath != Path)
                {
                    error += $" (runtime: [{runtimePath}])";
                }

                throw new ManagedException(error, exception);
            }

            try
            {
                // Forces every type to resolve, so a broken assembly throws here before the
                // current Assembly and singletons are replaced.
                runtimeAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException)
            {
                throw;
            }

            FinishReloading();

            Assembly = runtimeAssembly;
            // Singletons were created from the previous assembly's types, so they are discarded
            // and must be attached again.
            singletons.Clear();
        }

        public Type FindType(string name)
        {
            if (Assembly == null)
            {
                throw new InvalidOperationException("Assebly was never loaded");
            }

            return Assembly.GetType(name) ??
                throw new ManagedException($"Type {name} doesn't exist in assembly [{Path}]");
        }

        private IDictionary<IManagedObject, object> singletons = new Dictionary<IManagedObject, object>();

        /// <summary>
        /// A descriptor can be attached once per loaded assembly; a second attach throws until the
        /// next reload clears the map.
        /// </summary>
        public void AttachSingleton(IManagedObject descriptor, object instance)
        {
            if (singletons.ContainsKey(descriptor))
            {
                Type descriptorType = ManagedUtils.GetDescriptorType(descriptor);
                throw new ArgumentException($"Singleton instance for descriptor {descriptorType} is already attached");
            }

            singletons[descriptor] = instance;
        }

        public bool ContainsSingleton(IManagedObject descriptor) => singletons.ContainsKey(descriptor);

        /// <summary>
        /// Throws KeyNotFoundException if nothing is attached; call ContainsSingleton first.
        /// </summary>
        public object GetSingleton(IManagedObject descriptor) => singletons[descriptor];

        protected abstract bool AllowReloading();

        protected abstract void FinishReloading();

        protected abstract string GetRuntimeAssemblyPath();
    }
}
