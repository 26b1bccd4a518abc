namespace TaldaTor.Utils
{
    /// <summary>
    /// Эта стаья хранит информацию о версии сборки.
    /// </summary>
    public static class Version
    {
        private const string Major = "2";
        private const string Minor = "0";
        private const string Build = "1";
        public const string AssemblyVersion = Major + "." + Minor + "." + Build;
    }
}
