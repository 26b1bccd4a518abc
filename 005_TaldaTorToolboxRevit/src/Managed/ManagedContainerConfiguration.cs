using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Provides the way to setup the target managed container
    /// </summary>
    public sealed class ManagedContainerConfiguration {
        /// <summary>
        /// Gets or sets value indicating whether container supports assemblies reloading while in-session or not
        /// </summary>
        public bool AllowReloading { internal get; set; }

        /// <summary>
        /// Gets or sets the runtime cache size (in KB)
        /// </summary>
        public long MaxRuntimeSize {
            // Internal getters keep configurators from reading values back; only the container
            // reads them.
            internal get => maxRuntimeSize;
            set {
                // The 512 KB minimum applies only to values set here; the 131072 KB default is
                // already above it.
                const long threshold = 512;
                if (value < threshold) {
                    throw new ArgumentException($"{nameof(MaxRuntimeSize)} can't be less than {threshold} KB");
                }

                maxRuntimeSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the assembly check strategy that is used in cases when <see cref="AllowReloading"/> is
        /// set to true. Is ignored in other cases.
        /// </summary>
        public ManagedAssemblyCheckStrategy CheckStrategy { internal get; set; }

        /// <summary>
        /// Gets or sets the provider of managed containers assemblies collections. Assemblies provided will be loaded
        /// and executed within the host Revit process.
        /// </summary>
        /// <remarks>
        /// By default the <see cref="AutoDiscoverAssemblyProvider"/> is used.
        /// </remarks>
        public IAssemblyProvider AssemblyProvider {
            internal get => assemblyProvider;
            set {
                // Null is rejected so Configure can always call Provide() on the result.
                Check.NotNull(value, nameof(AssemblyProvider));
                assemblyProvider = value;
            }
        }

        /// <summary>
        /// The runtime cache size (in KB)
        /// </summary>
        private long maxRuntimeSize = 1024 * 128;

        /// <summary>
        /// The provider of managed containers assemblies collections
        /// </summary>
        private IAssemblyProvider assemblyProvider = new AutoDiscoverAssemblyProvider();

        /// <summary>
        /// Initializes a new configuration instance with default settings
        /// </summary>
        internal ManagedContainerConfiguration() {
        }
    }
}
