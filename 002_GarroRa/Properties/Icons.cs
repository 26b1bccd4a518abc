using System.Drawing;

namespace GarroRa.Properties
{
    /// <summary>
    /// The ribbon button's icons, embedded beside this file (blank placeholder art).
    /// </summary>
    internal static class Icons
    {
        internal static Bitmap logo_32 => Load("logo_32.png");

        internal static Bitmap logo_16 => Load("logo_16.png");

        private static Bitmap Load(string name) =>
            new Bitmap(typeof(Icons).Assembly.GetManifestResourceStream("GarroRa.Properties." + name));
    }
}
