/*
 * Keeps one process-wide orchestrator that builds a ManagedContainer per runner assembly and a
 * ManagedObjectWrapper per descriptor type, each through a Cache value provider set in the
 * constructor. Containers are handed this instance, so they can fetch descriptor wrappers and the
 * shared AssemblyRuntimeManager.
 */
using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    internal sealed class ContainerOrchestrator {
        private static readonly object LOCK = new object();

        private static ContainerOrchestrator instance;

        public static ContainerOrchestrator GetInstance() {
            // The outer check skips the lock once created; the inner check stops two threads that
            // both saw null from each building an instance.
            if (instance == null) {
                lock (LOCK) {
                    if (instance == null) {
                        instance = new ContainerOrchestrator();
                    }
                }
            }

            return instance;
        }

        private AssemblyRuntimeManager runtimeManager;

        private Cache<Type, ManagedObjectWrapper> descriptors = new Cache<Type, ManagedObjectWrapper>();

        private Cache<System.Reflection.Assembly, ManagedContainer> containers = new Cache<System.Reflection.Assembly, ManagedContainer>();

        private ContainerOrchestrator() {
            containers.ValueProvider = assembly => new ManagedContainer(this, assembly);
            // The descriptor type needs a public parameterless constructor and must implement
            // IManagedObject, or Activator or the cast throws.
            descriptors.ValueProvider = type => new ManagedObjectWrapper((IManagedObject) Activator.CreateInstance(type));
        }

        /// <summary>
        /// The first caller fixes the instance; later calls pass their size on, and the manager
        /// keeps the largest, so the zero passed by ManagedUtils changes nothing.
        /// </summary>
        public AssemblyRuntimeManager GetRuntimeManager(long maxRuntimeSize) {
            if (runtimeManager == null) {
                runtimeManager = new AssemblyRuntimeManager(maxRuntimeSize);
            } else {
                runtimeManager.MaxRuntimeSize = maxRuntimeSize;
            }
            return runtimeManager;
        }

        /// <summary>
        /// Applications and command proxies in one assembly all reach this same container.
        /// </summary>
        public ManagedContainer GetContainer(System.Reflection.Assembly assembly) => containers.GetOrUpdate(assembly);

        public ManagedObjectWrapper GetDescriptorWrapper(Type descriptorType) => descriptors.GetOrUpdate(descriptorType);
    }
}
