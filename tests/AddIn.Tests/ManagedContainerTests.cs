/*
 * Tests a container through which a proxy command and an application reach objects of a separately
 * built target assembly. ManagedFixture compiles those assemblies and creates their classes, and
 * the tests call them through dynamic. Without a configurator, the target is loaded once from its
 * own path. With the Reloading configurator, it is loaded from a copy in a runtime folder and
 * reloaded when its modification time or its hash changes, as CheckStrategy says. The proxy's
 * message names the build that ran, "v1" or "v2", and the App's Before and After counts are
 * checked after startup, reloads and shutdown.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaldaTor.Toolbox.Revit.Managed;
using Xunit;

namespace AddIn.Tests
{
    public class ManagedContainerTests
    {
        private static ExternalCommandData CommandData() => new ExternalCommandData(new UIApplication(new Application()));

        /// <summary>
        /// Returns the message the proxy set, which tells which target build answered.
        /// </summary>
        private static string Execute(ManagedFixture fixture)
        {
            string message = null;
            var proxy = (IExternalCommand) fixture.Create("Proxy");
            Assert.Equal(Result.Succeeded, proxy.Execute(CommandData(), ref message, new ElementSet()));
            return message;
        }

        [Fact]
        public void TheProxyRunsItsTargetClassAsRevitCallsIt()
        {
            var fixture = new ManagedFixture();
            var app = fixture.Create("App");
            app.OnStartup(new UIControlledApplication(new Application()));

            Assert.Equal("v1", Execute(fixture));
        }

        /// <summary>
        /// $STRATEGY is replaced in each test with a CheckStrategy member. A MaxRuntimeSize of 512
        /// is accepted here, while 511 is refused in the theory below.
        /// </summary>
        private const string Reloading = @"
    [ManagedContainerConfigurator]
    public class Configuration : IManagedContainerConfigurator {
        public void ConfigureContainer(ManagedContainerConfiguration configuration) {
            configuration.AllowReloading = true;
            configuration.MaxRuntimeSize = 512;
            configuration.CheckStrategy = ManagedAssemblyCheckStrategy.$STRATEGY;
        }
    }";

        private static dynamic Start(ManagedFixture fixture)
        {
            var app = fixture.Create("App");
            app.OnStartup(new UIControlledApplication(new Application()));
            return app;
        }

        /// <summary>
        /// The location of the assembly that defines the returned object shows where the target was
        /// loaded from.
        /// </summary>
        private static string TargetLocation(ManagedFixture fixture, dynamic app) =>
            ((object) app.Get(fixture.Type("ServiceDescriptor"))).GetType().Assembly.Location;

        [Fact]
        public void AnUnregisteredAssemblyOrAMissingClassIsRefused()
        {
            var fixture = new ManagedFixture();
            var app = Start(fixture);

            // ForeignDescriptor belongs to this test assembly, which the container hasn't
            // registered. MissingDescriptor names a class, Target.Missing, that the target lacks.
            Assert.Contains("is not registered", Assert.Throws<ManagedException>(() => app.Get(typeof(ForeignDescriptor))).Message);
            Assert.Contains("Target.Missing", Assert.Throws<ManagedException>(() => app.Get(fixture.Type("MissingDescriptor"))).Message);
        }

        [Fact]
        public void WithoutReloadingTheTargetIsLoadedOnceInPlace()
        {
            var fixture = new ManagedFixture();
            var app = Start(fixture);
            Assert.Equal("v1", Execute(fixture));
            Assert.Equal(fixture.TargetPath, TargetLocation(fixture, app));

            // With reloading off, a new build with a later time changes nothing: the answer stays
            // "v1" and After stays 1.
            fixture.CompileTarget("v2");
            File.SetLastWriteTime(fixture.TargetPath, DateTime.Now.AddMinutes(1));

            Assert.Equal("v1", Execute(fixture));
            Assert.Equal(1, (int) app.After);
        }

        [Theory]
        [InlineData("[ManagedContainerConfigurator] public class A : IManagedContainerConfigurator { public void ConfigureContainer(ManagedContainerConfiguration c) {} }" +
            "[ManagedContainerConfigurator] public class B : IManagedContainerConfigurator { public void ConfigureContainer(ManagedContainerConfiguration c) {} }",
            "Runner.A, Runner.B")]
        [InlineData("[ManagedContainerConfigurator] public class A {}", "doesn't implement")]
        [InlineData("[ManagedContainerConfigurator] public class A : IManagedContainerConfigurator { public void ConfigureContainer(ManagedContainerConfiguration c) { c.MaxRuntimeSize = 511; } }",
            "Failed to configure")]
        public void ConfiguratorsAreRefused(string configurator, string message)
        {
            // A bad configurator is reported by OnStartup, not by Create. The cases are two
            // configurators (both names listed), a class without the interface, and a refused
            // size.
            var app = new ManagedFixture(configurator).Create("App");

            var error = Assert.Throws<ManagedException>(() => app.OnStartup(new UIControlledApplication(new Application())));
            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void AChangedModificationTimeReloadsFromANewRuntimeCopy()
        {
            var fixture = new ManagedFixture(Reloading.Replace("$STRATEGY", "ByModificationTime"));
            var app = Start(fixture);
            var first = TargetLocation(fixture, app);
            // With reloading on, the target runs from a copy rather than from TargetPath, and the
            // same copy is reused while the file is unchanged.
            Assert.NotEqual(fixture.TargetPath, first);
            Assert.Equal(first, TargetLocation(fixture, app));

            File.SetLastWriteTime(fixture.TargetPath, DateTime.Now.AddMinutes(1));

            // A newer modification time gives a new copy; Before and After then read 1 and 2.
            Assert.NotEqual(first, TargetLocation(fixture, app));
            Assert.Equal(1, (int) app.Before);
            Assert.Equal(2, (int) app.After);
        }

        [Fact]
        public void AChangedHashReloadsTheNewBuild()
        {
            var fixture = new ManagedFixture(Reloading.Replace("$STRATEGY", "ByHash"));
            Start(fixture);
            Assert.Equal("v1", Execute(fixture));
            var time = File.GetLastWriteTime(fixture.TargetPath);

            fixture.CompileTarget("v2");
            // Restoring the old time leaves only the hash changed, which ByHash still detects.
            File.SetLastWriteTime(fixture.TargetPath, time);

            Assert.Equal("v2", Execute(fixture));
        }

        [Fact]
        public void TheRuntimeFolderRefusesACopyPastItsLimit()
        {
            var fixture = new ManagedFixture(Reloading.Replace("$STRATEGY", "ByModificationTime"));
            Start(fixture);
            // The filler goes into the shared TaldaTor_Managed_Runtime folder under the temp path,
            // sized 513 × 1024 bytes against the configured 512. The next copy is then expected to
            // fail, and finally removes the filler so later tests can copy again.
            var filler = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TaldaTor_Managed_Runtime")).FullName, "filler-" + Guid.NewGuid());
            File.WriteAllBytes(filler, new byte[513 * 1024]);
            try
            {
                Assert.Contains("size limit", Assert.Throws<ManagedException>(() => Execute(fixture)).Message);
            }
            finally
            {
                File.Delete(filler);
            }
        }

        [Fact]
        public void ASingletonLivesUntilAReloadAndFieldsGetTheWorkingDirectory()
        {
            var fixture = new ManagedFixture(Reloading.Replace("$STRATEGY", "ByModificationTime"));
            var app = Start(fixture);
            var singleton = fixture.Type("SingletonDescriptor");
            object first = app.Get(singleton);
            // The singleton is returned again until Reload(true), while ServiceDescriptor yields a
            // new object on each call.
            Assert.Same(first, app.Get(singleton));
            Assert.NotSame(app.Get(fixture.Type("ServiceDescriptor")), app.Get(fixture.Type("ServiceDescriptor")));
            // The singleton's Folder is expected to be the fixture's folder.
            Assert.Equal(fixture.Folder, (string) ((dynamic) first).Folder);

            app.Reload(true);

            Assert.NotSame(first, app.Get(singleton));
        }

        [Fact]
        public void ContextsLockAndShutdownDetachesEvenWhenItFails()
        {
            var fixture = new ManagedFixture(Reloading.Replace("$STRATEGY", "ByModificationTime"));
            var failing = Start(fixture);
            var other = Start(fixture);

            // A context leaked out of its scope refuses use, and reloading from inside it is
            // refused too.
            ManagedContext context = failing.Leak();
            Assert.Throws<ManagedException>(() => context.GetInstance<object>(fixture.Type("ServiceDescriptor")));
            Assert.Throws<ManagedException>(() => { failing.ReloadInside(); });

            failing.FailShutdown = true;
            Assert.Throws<InvalidOperationException>(() => failing.OnShutdown(null));
            // After failing's shutdown throws, reloading other raises only other's After, to 2, so
            // the failed shutdown still detached failing.
            other.Reload(true);

            Assert.Equal(1, (int) failing.After);
            Assert.Equal(2, (int) other.After);
        }

        /// <summary>
        /// A descriptor whose target assembly and class are registered nowhere.
        /// </summary>
        public class ForeignDescriptor : IManagedObject
        {
            public string GetTargetAssembly() => "Elsewhere";

            public string GetTargetName() => "Elsewhere.Command";
        }
    }
}
