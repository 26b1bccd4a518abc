/*
 * Builds two assemblies at test time from C# source templates into a fresh temporary folder: a
 * target holding an external command and a service, and a runner whose application, proxy and
 * descriptors name that target. The constructor fills $MESSAGE, $TARGET and the optional
 * $CONFIGURATOR text, compiles the target and then the runner, and loads the runner. Tests then
 * create runner types by short name through Create or Type, and may call CompileTarget again to
 * rebuild the target under the same path.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;

namespace AddIn.Tests
{
    /// <summary>
    /// Compiles a runner assembly (a ManagedApplication, a command proxy, descriptors and the
    /// given configurator) and a target assembly beside it, free of WPF, in a folder of their own,
    /// as GarroRa.dll and JalvoTix.dll lie side by side.
    /// </summary>
    internal sealed class ManagedFixture
    {
        /// <summary>
        /// App exposes ManagedApplication's protected calls and counts BeforeReload and AfterLoad
        /// calls. $TARGET becomes the target's assembly name in Proxy and both descriptors, and
        /// $CONFIGURATOR is pasted as further declarations inside the Runner namespace, empty by
        /// default.
        /// </summary>
        private const string Runner = @"
using System;
using Autodesk.Revit.UI;
using TaldaTor.Toolbox.Revit.Managed;
namespace Runner {
    public class App : ManagedApplication {
        public int Before, After;
        public bool FailShutdown;
        protected override Result Startup() => Result.Succeeded;
        protected override Result Shutdown() { if (FailShutdown) throw new InvalidOperationException(""shutdown""); return Result.Succeeded; }
        public override void BeforeReload() => Before++;
        public override void AfterLoad() => After++;
        public object Get(Type descriptor) => WithManagedContext(it => it.GetInstance<object>(descriptor));
        public ManagedContext Leak() => WithManagedContext(it => it);
        public void Reload(bool forced) => ReloadAssemblies(forced);
        public void ReloadInside() => WithManagedContext(it => ReloadAssemblies());
    }
    public class Proxy : ManagedCommandProxy {
        public override string GetTargetAssembly() => ""$TARGET"";
        public override string GetTargetName() => ""Target.Command"";
    }
    public class ServiceDescriptor : IManagedObject {
        public string GetTargetAssembly() => ""$TARGET"";
        public string GetTargetName() => ""Target.Service"";
    }
    [ManagedSingleton]
    public class SingletonDescriptor : ServiceDescriptor { }
    public class MissingDescriptor : IManagedObject {
        public string GetTargetAssembly() => ""$TARGET"";
        public string GetTargetName() => ""Target.Missing"";
    }
    $CONFIGURATOR
}";

        /// <summary>
        /// Command writes the $MESSAGE text into its message, so after CompileTarget with another
        /// message a test can tell which build of the target ran.
        /// </summary>
        private const string Target = @"
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaldaTor.Toolbox.Revit.Managed;
namespace Target {
    public class Command : IExternalCommand {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements) {
            message = ""$MESSAGE"";
            return Result.Succeeded;
        }
    }
    public class Service {
        [ManagedWorkingDirectory] public string Folder;
    }
}";

        /// <summary>
        /// Static, so it is shared by every fixture in the run and each one gets distinct names:
        /// the first fixture makes Target1.dll and Runner1.dll, the second Target2.dll and
        /// Runner2.dll.
        /// </summary>
        private static int count;

        public ManagedFixture(string configurator = "", string message = "v1")
        {
            Folder = Path.Combine(Path.GetTempPath(), "managed-" + Guid.NewGuid());
            Directory.CreateDirectory(Folder);
            // The pre-increment happens once here, so the runner file below reuses the same
            // number.
            TargetName = "Target" + ++count;
            TargetPath = Path.Combine(Folder, TargetName + ".dll");
            CompileTarget(message);
            var runnerPath = Path.Combine(Folder, "Runner" + count + ".dll");
            // Plain text substitution: each $TARGET gets the bare name without ".dll", as in
            // "Target1".
            Compile(Runner.Replace("$TARGET", TargetName).Replace("$CONFIGURATOR", configurator), runnerPath);
            Assembly = Assembly.LoadFrom(runnerPath);
        }

        public string Folder { get; }

        public string TargetName { get; }

        public string TargetPath { get; }

        public Assembly Assembly { get; }

        /// <summary>
        /// Returns dynamic so tests can call runner members without compile-time references; an
        /// unknown type name gives a null Type, and CreateInstance then throws.
        /// </summary>
        public dynamic Create(string type) => Activator.CreateInstance(Assembly.GetType("Runner." + type));

        public Type Type(string type) => Assembly.GetType("Runner." + type);

        /// <summary>Builds the target again, as a developer rebuilding it while Revit runs.</summary>
        public void CompileTarget(string message) => Compile(Target.Replace("$MESSAGE", message), TargetPath);

        /// <summary>
        /// References the Revit and Toolbox assemblies in Catalogue.Folder plus System and
        /// System.Core. Any compiler error throws with all errors joined by newlines, so a
        /// configurator that does not compile fails the fixture's constructor.
        /// </summary>
        private static void Compile(string source, string path)
        {
            var references = new[] { "RevitAPI.dll", "RevitAPIUI.dll", "TaldaTor.Toolbox.dll", "TaldaTor.Toolbox.Revit.dll" }
                .Select(it => Path.Combine(Catalogue.Folder, it)).Concat(new[] { "System.dll", "System.Core.dll" }).ToArray();
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(references, path), source);
            if (result.Errors.HasErrors)
            {
                throw new InvalidOperationException(string.Join("\n", result.Errors.Cast<CompilerError>()));
            }
        }
    }
}
