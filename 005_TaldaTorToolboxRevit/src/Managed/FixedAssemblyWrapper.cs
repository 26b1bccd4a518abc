/*
 * Wraps an assembly loaded once straight from its path: both checks are true only until the first
 * load, so later reload calls do nothing.
 */
namespace TaldaTor.Toolbox.Revit.Managed
{
    internal class FixedAssemblyWrapper : AssemblyWrapper
    {
        public FixedAssemblyWrapper(string path) : base(path)
        {
        }

        public override bool CheckReloadingRequired() => Assembly == null;

        protected override bool AllowReloading() => Assembly == null;

        protected override void FinishReloading() => CommonUtils.Noop();

        protected override string GetRuntimeAssemblyPath() => Path;
    }
}
