using Autodesk.Revit.UI;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Defines the top-level runner of external code
    /// </summary>
    public abstract class ManagedApplication : IExternalApplication {
        /// <summary>
        /// Gets the working directory of container
        /// </summary>
        [System.Obsolete("Use ManagedUtils.GetAssemblyDirectory() instead")]
        protected string WorkingDirectory { get; private set; }

        /// <summary>
        /// Gets the Revit application instance
        /// </summary>
        protected UIControlledApplication Application { get; private set; }

        /// <summary>
        /// Handles Revit application startup
        /// </summary>
        /// <param name="application">Revit application instance</param>
        /// <returns>Operation execution status</returns>
        public Result OnStartup(UIControlledApplication application) {
            // Applications in the same assembly share one container, so all of them receive the
            // reload notifications for it.
            var orchestrator = ContainerOrchestrator.GetInstance();
            System.Reflection.Assembly assembly = GetType().Assembly;
            container = orchestrator.GetContainer(assembly);
            // Attach before Startup so that a reload triggered during startup already notifies
            // this application.
            container.AttachApplication(this);
            // Set from the container while attached; it becomes null again on shutdown.
            WorkingDirectory = container.Location;
            Application = application;
            return Startup();
        }

        /// <summary>
        /// Handles Revit application shutdown
        /// </summary>
        /// <param name="application">Revit application instance</param>
        /// <returns>Operation execution status</returns>
        public Result OnShutdown(UIControlledApplication application) {
            // The finally block detaches even when Shutdown throws, so a failed shutdown never
            // leaves this application in the container's notification list.
            try {
                return Shutdown();
            } finally {
                WorkingDirectory = null;
                Application = null;
                container.DetachApplication(this);
                container = null;
            }
        }

        /// <summary>
        /// Wraps execution of passed code block within managed context
        /// </summary>
        /// <param name="block">Code to execute</param>
        protected void WithManagedContext(System.Action<ManagedContext> block) => container.WithContext(true, block);

        /// <summary>
        /// Wraps execution of passed code block within managed context and returns result
        /// </summary>
        /// <param name="block">Code to execute</param>
        /// <returns>Result of code execution</returns>
        protected T WithManagedContext<T>(System.Func<ManagedContext, T> block) => container.WithContext(true, block);

        /// <summary>
        /// Explicitly triggers check of assemblies modifications
        /// </summary>
        /// <param name="forced">Return true to indicate to reload assemblies even in case there are no changes in</param>
        protected void ReloadAssemblies(bool forced = false) {
            // Reloading from inside a context would swap assemblies while objects from the running
            // block are still in use, so it is refused here.
            if (container.ContextExists) {
                throw new ManagedException("Container can't be reloaded when it's working within context");
            }

            // With forced false, nothing is reloaded unless some assembly reports a change.
            container.ReloadAssemblies(forced);
        }

        /// <summary>
        /// Gets an instance of the object using its descriptors
        /// </summary>
        /// <typeparam name="TDescriptor">The type of the descriptor of the object to create</typeparam>
        /// <typeparam name="TTarget">The type of the target object</typeparam>
        /// <returns>An instance of the requested object</returns>
        [System.Obsolete("Use WithManagedContext() instead")]
        protected TTarget GetInstance<TDescriptor, TTarget>()
            where TDescriptor : IManagedObject
            where TTarget : class {
            TTarget instance = null;
            // The instance comes out through a captured local because this overload of
            // WithManagedContext returns nothing.
            WithManagedContext(it => instance = it.GetInstance<TDescriptor, TTarget>());
            return instance;
        }

        /// <summary>
        /// Handles container container dereference and load event
        /// </summary>
        public virtual void BeforeReload() { }

        /// <summary>
        /// Handles new version of container loading event
        /// </summary>
        public virtual void AfterLoad() { }

        /// <summary>
        /// Defines abstract application startup logic
        /// </summary>
        /// <returns>Operation execution status</returns>
        protected abstract Result Startup();

        /// <summary>
        /// Defines abstract application shutdown logic
        /// </summary>
        /// <returns>Operation execution status</returns>
        protected abstract Result Shutdown();

        /// <summary>
        /// Holds managed container instance
        /// </summary>
        private ManagedContainer container;
    }
}
