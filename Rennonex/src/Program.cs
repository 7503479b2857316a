using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Rennonex.License;

namespace Rennonex
{
    internal static class Program
    {
        public static MainWindow MainWindow { get; private set; }

        public static NetworkMonitor NetworkMonitor { get; } = new NetworkMonitor();

        /// <summary>
        /// Only major.minor.build; ToString(3) drops the revision number.
        /// </summary>
        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Created first, so everything started below can write under the application data
            // folder.
            Directory.CreateDirectory(SharedConstants.ApplicationDataFolder);

            LicenseHelper.CheckGenuineness();
            Localization.Language.Instance.SetLanguage(Settings.Instance.LanguageCode);

            MainWindow = new MainWindow();
            Application.Run(MainWindow);
        }
    }
}
