using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TaldaTor.Toolbox.Revit.Managed {
    /// <summary>
    /// Class that represents a managed assembly execution environment
    /// </summary>
    internal sealed class ManagedContainer {
        /// <summary>Holds a collection of management assemblies</summary>
        private IReadOnlyDictionary<string, AssemblyWrapper> assemblies;

        /// <summary>
        /// Gets the orchestrator
        /// </summary>
        private ContainerOrchestrator Orchestrator { get; }

        /// <summary>
        /// Gets the cache of object retrieval tokens
        /// </summary>
        private Cache<Type, ManagedObjectToken> Tokens { get; } = new Cache<Type, ManagedObjectToken>();

        /// <summary>
        /// Gets the location of the container
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// Gets value indicating if context instance exists
        /// </summary>
        public bool ContextExists => context != null;

        /// <summary>
        /// Includes non-public and static fields, so working-directory injection also reaches
        /// private and static fields of the target type.
        /// </summary>
        private const BindingFlags FIELD_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Holds container execution context
        /// </summary>
        private ManagedContext context;

        /// <summary>
        /// Indicates that container is reloading assemblies. Prevents recursion while reloading.
        /// </summary>
        private bool isReloading;

        /// <summary>
        /// Indicates that container is retrieving an object
        /// </summary>
        private bool isObjectRetrievalLocked;

        /// <summary>
        /// Indicates whether assemblies are loaded first time
        /// </summary>
        private bool isFirstReload = true;

        /// <summary>
        /// Holds a collection of managed applications
        /// </summary>
        private ICollection<ManagedApplication> applications = new List<ManagedApplication>();

        /// <summary>
        /// Constructs a new managed container instance
        /// </summary>
        /// <param name="orchestrator">The orchestrator</param>
        /// <param name="runnerAssembly">The runner assembly</param>
        public ManagedContainer(ContainerOrchestrator orchestrator, Assembly runnerAssembly) {
            Orchestrator = orchestrator;
            Location = CommonUtils.GetAssemblyDirectory(runnerAssembly);
            Configure(runnerAssembly, orchestrator);

            // Tokens are cached per descriptor type, so the path lookup and registration check run
            // only on the first request for each type.
            Tokens.ValueProvider = type => {
                ManagedObjectWrapper descriptor = Orchestrator.GetDescriptorWrapper(type);
                var path = ManagedUtils.GetAssemblyPath(Location, descriptor.GetTargetAssembly());
                // Only assemblies listed by the configured provider can host targets; a descriptor
                // naming any other assembly fails here.
                if (!assemblies.ContainsKey(path)) {
                    throw new ManagedException($"Requested assembly {path} is not registered");
                }
                AssemblyWrapper assembly = assemblies[path];
                return new ManagedObjectToken(descriptor, assembly);
            };

            // The handler only resolves dependencies of registered assemblies, and only from the
            // container directory when the file exists; otherwise it returns null so other
            // resolvers can try.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => {
                // A null requesting assembly gives no way to tell whether the request came from
                // this container.
                if (args.RequestingAssembly == null) {
                    return null;
                }

                var requestingAssembly = ManagedUtils.GetAssemblyPath(Location, args.RequestingAssembly.FullName);
                if (!assemblies.ContainsKey(requestingAssembly)) {
                    return null;
                }

                return ManagedUtils.GetAssemblyPath(Location, args.Name).TakeIf(File.Exists)?.Let(Assembly.LoadFrom);
            };
        }

        /// <summary>
        /// Configures the container
        /// </summary>
        /// <param name="assembly">The assembly containing configuration definition</param>
        /// <param name="orchestrator">The orchestrator</param>
        private void Configure(Assembly assembly, ContainerOrchestrator orchestrator) {
            // A missing configurator is allowed and leaves the default configuration; two or more
            // are rejected.
            ICollection<Type> configurators = assembly.GetTypes()
                .Where(it => it.GetCustomAttribute<ManagedContainerConfiguratorAttribute>() != null)
                .ToList();

            if (configurators.Count > 1) {
                throw new ManagedException($"Assembly {assembly} can have no more than one configurator, " +
                    $"possible candidates: {string.Join(", ", configurators)}");
            }

            // Only reached with zero or one candidate, so First() names the single offending type.
            if (configurators.Any(it => !typeof(IManagedContainerConfigurator).IsAssignableFrom(it))) {
                throw new ManagedException($"Type {configurators.First()} marked as configurator doesn't implement " +
                    $"{typeof(IManagedContainerConfigurator)}");
            }

            var configuration = new ManagedContainerConfiguration();

            if (configurators.Count == 1) {
                Type configuratorType = configurators.Single();
                IManagedContainerConfigurator configurator;
                try {
                    configurator = (IManagedContainerConfigurator) Activator.CreateInstance(configuratorType);
                } catch (Exception exception) {
                    throw new ManagedException($"Failed to create an instance of configurator {configuratorType}", exception);
                }
                try {
                    configurator.ConfigureContainer(configuration);
                } catch (Exception exception) {
                    throw new ManagedException("Failed to configure a container", exception);
                }
            }

            Func<string, AssemblyWrapper> assemblyWrapperProvider;
            if (configuration.AllowReloading) {
                // The configuration is in KB and the runtime manager takes bytes, so the default
                // 131072 KB becomes 134217728.
                AssemblyRuntimeManager runtimeManager = orchestrator.GetRuntimeManager(configuration.MaxRuntimeSize * 1024);

                Func<IAssemblyChangeChecker> assemblyChangeCheckerProvider;
                switch (configuration.CheckStrategy) {
                    case ManagedAssemblyCheckStrategy.ByModificationTime:
                        assemblyChangeCheckerProvider = () => new TimedAssemblyChangeChecker();
                        break;
                    case ManagedAssemblyCheckStrategy.ByHash:
                        assemblyChangeCheckerProvider = () => new HashedAssemblyChangeChecker();
                        break;
                    default:
                        throw new ManagedException("Unknown assembly change check strategy");
                }

                // Each wrapper gets its own checker instance, so per-file state kept by a checker
                // is never shared between assemblies.
                assemblyWrapperProvider = path => {
                    IAssemblyChangeChecker assemblyChangeChecker = assemblyChangeCheckerProvider();
                    return new ReloadableAssemblyWrapper(path, runtimeManager, assemblyChangeChecker);
                };
            } else {
                assemblyWrapperProvider = path => new FixedAssemblyWrapper(path);
            }

            IAssemblyProvider assemblyProvider = configuration.AssemblyProvider;
            // The auto-discover provider is bound to the runner assembly only if the configurator
            // has not already bound it.
            if (assemblyProvider is AutoDiscoverAssemblyProvider autoDiscoverAssemblyProvider
                && !autoDiscoverAssemblyProvider.IsAssemblyBound) {
                autoDiscoverAssemblyProvider.BindAssembly(assembly);
            }

            // Distinct runs on raw names, so two spellings of one file can still map to the same
            // path and make ToDictionary throw on the duplicate key.
            assemblies = assemblyProvider.Provide()
                .Distinct()
                .Select(it => ManagedUtils.GetAssemblyPath(Location, it))
                .ToDictionary(it => it, it => assemblyWrapperProvider(it));
        }

        /// <summary>
        /// Reloads assemblies in case of any changes in their code
        /// </summary>
        /// <param name="forced">If true even unmodified assemblies will be reloaded</param>
        public void ReloadAssemblies(bool forced) {
            if (isReloading) {
                throw new ManagedException("This container is already in reloading state");
            }

            isReloading = true;
            try {
                // Any() stops at the first assembly that reports a change, so later assemblies are
                // not checked in that pass.
                if (!(forced || assemblies.Any(it => it.Value.CheckReloadingRequired()))) {
                    return;
                }

                // Skipped on the first load because there are no previously loaded assemblies for
                // applications to release.
                if (!isFirstReload) {
                    WithContext(false, it => {
                        foreach (ManagedApplication application in applications) {
                            application.BeforeReload();
                        }
                    });
                }

                isFirstReload = false;

                foreach (AssemblyWrapper assembly in assemblies.Values) {
                    assembly.ReloadAssembly();
                }

                // Runs after every reload, including the first, so applications see AfterLoad once
                // the initial load completes.
                WithContext(false, it => {
                    foreach (ManagedApplication application in applications) {
                        application.AfterLoad();
                    }
                });
            } finally {
                // Cleared in finally so a failed reload does not block all later reloads.
                isReloading = false;
            }
        }

        /// <summary>
        /// Wraps execution of passed code block within managed context
        /// </summary>
        /// <param name="allowReload">Indicates if allow to reload recently modified assemblies</param>
        /// <param name="block">Code to execute</param>
        public void WithContext(bool allowReload, System.Action<ManagedContext> block)
            => WithContext(allowReload, it => {
                block(it);
                return 0;
            });

        /// <summary>
        /// Wraps execution of passed code block within managed context and returns result
        /// </summary>
        /// <param name="allowReload">Indicates if allow to reload recently modified assemblies</param>
        /// <param name="block">Code to execute</param>
        /// <returns>Result of code execution</returns>
        public T WithContext<T>(bool allowReload, System.Func<ManagedContext, T> block) {
            // Nested calls reuse the outer context and never reload, so reloading happens only at
            // the outermost entry.
            if (context != null) {
                return block(context);
            }

            try {
                context = new ManagedContext(this);
                if (allowReload) {
                    // The context is set before reloading, so the reload's own WithContext calls
                    // reuse it and ReloadAssemblies called from there sees ContextExists.
                    ReloadAssemblies(false);
                }

                return block(context);
            } finally {
                if (context != null) {
                    // Locking the context makes any reference that escaped the block throw on
                    // later use instead of reaching a reloaded container.
                    context.Lock();
                    context = null;
                }
            }
        }

        /// <summary>
        /// Creates an instance of the specified type
        /// </summary>
        /// <param name="targetType">The target type</param>
        /// <returns>An instance of the specified type</returns>
        private object CreateInstance(Type targetType) {
            object target;
            try {
                target = Activator.CreateInstance(targetType);
            } catch (Exception exception) {
                throw new ManagedException($"Failed to create an instance of type {targetType}", exception);
            }
            EnumerableUtils.ForEach(targetType.GetFields(FIELD_BINDING_FLAGS)
                .Where(it => it.GetCustomAttribute<ManagedWorkingDirectoryAttribute>() != null), it => {
                    // The check accepts any field type that can hold a string, so fields typed as
                    // object also qualify.
                    if (!it.FieldType.IsAssignableFrom(typeof(string))) {
                        throw new ManagedException($"Attribute [ManagedWorkingDirectory] can be used only on string fields (in {targetType})");
                    }

                    try {
                        it.SetValue(target, Location);
                    } catch (FieldAccessException exception) {
                        throw new ManagedException($"Failed to get access to field {it} in {targetType}", exception);
                    }
                });

            return target;
        }

        /// <summary>
        /// Gets an instance of the object using its descriptors
        /// </summary>
        /// <typeparam name="T">The type of the target object</typeparam>
        /// <param name="descriptorType">The descriptor type of the object to create</param>
        /// <returns>An instance of the requested object</returns>
        public T GetInstance<T>(Type descriptorType) where T : class {
            // Blocks reentrancy: a target whose constructor asks for another managed object fails
            // here instead of recursing.
            if (isObjectRetrievalLocked) {
                throw new ManagedException("Attempt to retrieve an object while previous request is not finished");
            }

            isObjectRetrievalLocked = true;
            try {
                ManagedObjectToken token = Tokens.GetOrUpdate(descriptorType);
                ManagedObjectWrapper descriptor = token.Descriptor;
                AssemblyWrapper assembly = token.Assembly;
                Type target = assembly.FindType(descriptor.GetTargetName());
                if (!typeof(T).IsAssignableFrom(target)) {
                    throw new ManagedException($"Requested object of type {target} can't be casted to type {typeof(T)}");
                }

                // Singletons are kept by the assembly wrapper, so a stored instance lives only as
                // long as that wrapper keeps it.
                if (assembly.ContainsSingleton(descriptor)) {
                    return (T) assembly.GetSingleton(descriptor);
                }

                var instance = (T) CreateInstance(target);
                // Stored only after injection succeeded, so a failed construction never leaves a
                // half-built singleton.
                if (descriptor.IsSingleton) {
                    assembly.AttachSingleton(descriptor, instance);
                }

                return instance;
            } finally {
                isObjectRetrievalLocked = false;
            }
        }

        /// <summary>
        /// Attaches new managed application
        /// </summary>
        /// <param name="application">Managed application to attach</param>
        public void AttachApplication(ManagedApplication application) => applications.Add(application);

        /// <summary>
        /// Detaches existing managed application
        /// </summary>
        /// <param name="application">Managed application to detach</param>
        public void DetachApplication(ManagedApplication application) => applications.Remove(application);

        /// <summary>
        /// Holds meta objects list for faster object retrieval
        /// </summary>
        private class ManagedObjectToken {
            public ManagedObjectWrapper Descriptor { get; }

            public AssemblyWrapper Assembly { get; }

            public ManagedObjectToken(ManagedObjectWrapper descriptor, AssemblyWrapper assembly) {
                Descriptor = descriptor;
                Assembly = assembly;
            }
        }
    }
}
