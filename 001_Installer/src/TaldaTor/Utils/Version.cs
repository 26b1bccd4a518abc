/*
 * Joins three constants into "2.0.1", which the installer stamps on each manifest entry.
 */
namespace TaldaTor.Utils
{
    public static class Version
    {
        private const string Major = "2";
        private const string Minor = "0";
        private const string Build = "1";
        public const string AssemblyVersion = Major + "." + Minor + "." + Build;
    }
}
