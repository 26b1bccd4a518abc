/*
 * Wraps an assembly that reloads whenever the checker reports a change or nothing is loaded yet;
 * each load uses a fresh copy from the runtime manager, and a successful load makes the checker
 * record the file's current state as the new baseline.
 */
namespace TaldaTor.Toolbox.Revit.Managed
{
    internal class ReloadableAssemblyWrapper : AssemblyWrapper
    {
        private AssemblyRuntimeManager manager;

        private IAssemblyChangeChecker checker;

        public ReloadableAssemblyWrapper(string path, AssemblyRuntimeManager manager, IAssemblyChangeChecker checker)
            : base(path)
        {
            this.manager = manager;
            this.checker = checker;
        }

        public override bool CheckReloadingRequired() => checker.CheckAssemblyChanged(Path) || Assembly == null;

        protected override bool AllowReloading() => true;

        protected override void FinishReloading() => checker.UpdateData(Path);

        protected override string GetRuntimeAssemblyPath() => manager.CreateRuntimeCopy(Path);
    }
}
