using System.Drawing;
using System.Resources;

namespace Rennonex.Properties
{
    /// <summary>
    /// The program's images from Resources.resx (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// GetObject returns null for an unknown name, so the casts below give null rather than
        /// throwing.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager("Rennonex.Properties.Resources", typeof(Resources).Assembly);

        internal static Icon AppIcon => (Icon)ResourceManager.GetObject("AppIcon");

        internal static Bitmap installer_old => (Bitmap)ResourceManager.GetObject("installer_old");
    }
}
