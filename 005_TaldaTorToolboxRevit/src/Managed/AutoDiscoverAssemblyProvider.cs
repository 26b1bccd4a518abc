/*
 * Lists assembly paths from the types of one bound assembly: BindAssembly must be called before
 * Provide, which takes every non-abstract type implementing IManagedObject and asks the
 * ContainerOrchestrator's descriptor wrapper for that type's target assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TaldaTor.Toolbox.Revit.Managed
{
    /// <summary>
    /// Provider for auto discovery by using assembly scan for all types
    /// </summary>
    public sealed class AutoDiscoverAssemblyProvider : IAssemblyProvider
    {
        public bool IsAssemblyBound => assembly != null;

        private Assembly assembly;

        public void BindAssembly(Assembly assembly)
        {
            Check.NotNull(assembly, nameof(assembly));
            this.assembly = assembly;
        }

        public IReadOnlyCollection<string> Provide()
        {
            if (assembly == null)
            {
                throw new InvalidOperationException("No assembly was bound");
            }

            ContainerOrchestrator orchestrator = ContainerOrchestrator.GetInstance();
            // Yields one entry per matching type, so several types pointing at the same assembly
            // give repeated entries.
            return assembly.GetTypes().Where(it => typeof(IManagedObject).IsAssignableFrom(it) &&
                !it.IsAbstract).Select(it => orchestrator.GetDescriptorWrapper(it).GetTargetAssembly()).ToList();
        }
    }
}
