using System;
using System.Reflection;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Provides a way to describe the object for retrieval
    /// </summary>
    internal class ManagedObjectWrapper : IManagedObject {
        /// <summary>
        /// Gets the type of the original descriptor
        /// </summary>
        public Type DescriptorType { get; }

        /// <summary>
        /// returns the target assembly name
        /// </summary>
        public string GetTargetAssembly() => TargetAssembly;

        /// <summary>
        /// returns the name of the target class
        /// </summary>
        public string GetTargetName() => TargetName;

        /// <summary>
        /// Indicates if descriptor is a singleton type
        /// </summary>
        public bool IsSingleton { get; }

        /// <summary>
        /// Constructs new object wrapper instance
        /// </summary>
        /// <param name="descriptor">The original object descriptor (used on host side)</param>
        public ManagedObjectWrapper(IManagedObject descriptor) {
            // Wrapping a wrapper is refused because GetDescriptorType would report the wrapper's
            // original type, not a new one.
            if (descriptor is ManagedObjectWrapper) {
                throw new ArgumentException("This descriptor is already wrapped");
            }
            DescriptorType = ManagedUtils.GetDescriptorType(descriptor);
            // The singleton attribute is read from the descriptor type, not the target type.
            IsSingleton = DescriptorType.GetCustomAttribute<ManagedSingletonAttribute>() != null;
            // Names are copied once at construction, so a descriptor returning changing values is
            // fixed at its first answer.
            TargetAssembly = descriptor.GetTargetAssembly();
            TargetName = descriptor.GetTargetName();
        }

        private string TargetAssembly { get; }

        private string TargetName { get; }
    }
}
