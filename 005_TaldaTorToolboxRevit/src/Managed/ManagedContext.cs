using System;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines the execution context of the <see cref="ManagedApplication" />
    /// </summary>
    public class ManagedContext {
        /// <summary>
        /// Initializes context instance with specified container
        /// </summary>
        /// <param name="container">The managed container</param>
        internal ManagedContext(ManagedContainer container) {
            // A context serves one WithContext run of its container and is locked when that run
            // ends.
            this.container = container;
        }

        /// <summary>
        /// Gets an instance of the requested type from managed container
        /// </summary>
        /// <typeparam name="TDescriptor">The type of descriptor of the target type</typeparam>
        /// <typeparam name="TTarget">Target type to retrieve</typeparam>
        /// <returns>An instance of the requested type</returns>
        public TTarget GetInstance<TDescriptor, TTarget>() where TDescriptor : IManagedObject where TTarget : class {
            // Checked here as well so a locked context fails before the descriptor type check.
            CheckLock();
            return GetInstance<TTarget>(typeof(TDescriptor));
        }

        /// <summary>
        /// Gets an instance of the requested type from managed container
        /// </summary>
        /// <typeparam name="TTarget">Target type to retrieve</typeparam>
        /// <param name="descriptorType">Type of object descriptor, used to find the target object</param>
        /// <returns>An instance of the requested type</returns>
        public TTarget GetInstance<TTarget>(Type descriptorType) where TTarget : class {
            CheckLock();
            // Rejects non-descriptor types before they reach the container, whose token provider
            // would try to instantiate them.
            if (!typeof(IManagedObject).IsAssignableFrom(descriptorType)) {
                throw new ManagedException($"{descriptorType} is not an {nameof(IManagedObject)}");
            }

            return container.GetInstance<TTarget>(descriptorType);
        }

        /// <summary>
        /// Places ban on instance retrieval
        /// </summary>
        internal void Lock() {
            // One-way: nothing clears the flag, so a locked context can never be reused.
            locked = true;
        }

        private void CheckLock() {
            if (locked) {
                throw new ManagedException("This context is locked");
            }
        }

        /// <summary>
        /// The managed container
        /// </summary>
        private ManagedContainer container;

        /// <summary>
        /// Indicates whether instance retrieval is allowed
        /// </summary>
        private bool locked;
    }
}
