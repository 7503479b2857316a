/*
 * Reads and writes the per-user browser-emulation setting, which selects the rendering mode of the
 * WebBrowser control for the running executable. The installed Internet Explorer major version
 * comes from the machine-wide registry. The parameterless SetBrowserEmulationVersion maps that
 * version to an enum value and stores it under FEATURE_BROWSER_EMULATION, named after the
 * executable's file name. Registry security and access errors are swallowed, so failures show up
 * only as 0, Default or false.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Rennonex {
    public static class WBEmulator {
        public static int GetInternetExplorerMajorVersion() {
            int result = 0;
            try {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
                if (registryKey != null) {
                    // svcVersion is read first, and Version is used only when svcVersion is
                    // missing.
                    object versionValue = registryKey.GetValue("svcVersion", null) ?? registryKey.GetValue("Version", null);
                    if (versionValue != null) {
                        string version = versionValue.ToString();
                        // The major version is the text before the first dot. For example,
                        // "11.0.9600" gives separator 2 and parses "11". A version with no dot or
                        // a non-numeric prefix leaves result at 0.
                        int separator = version.IndexOf('.');
                        if (separator != -1) {
                            Int32.TryParse(version.Substring(0, separator), out result);
                        }
                    }
                }
            }
            catch (System.Security.SecurityException) {
            }
            catch (System.UnauthorizedAccessException) {
            }
            return result;
        }

        public static BrowserEmulationVersion GetBrowserEmulationVersion() {
            BrowserEmulationVersion result = BrowserEmulationVersion.Default;
            try {
                using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (registryKey != null) {
                    // The value name is the executable's file name without its path, taken from
                    // the first command-line argument.
                    string programName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
                    object storedValue = registryKey.GetValue(programName, null);
                    if (storedValue != null) {
                        // The stored number is cast straight to the enum, and a missing key or
                        // value leaves Default.
                        result = (BrowserEmulationVersion)Convert.ToInt32(storedValue);
                    }
                }
            }
            catch (System.Security.SecurityException) {
            }
            catch (System.UnauthorizedAccessException) {
            }
            return result;
        }

        public static bool SetBrowserEmulationVersion(BrowserEmulationVersion browserEmulationVersion) {
            bool result = false;
            try {
                using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (registryKey != null) {
                    string programName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
                    // Default is never written; its value is deleted instead, and the false
                    // argument keeps the delete from throwing when the value is absent.
                    if (browserEmulationVersion != BrowserEmulationVersion.Default) {
                        registryKey.SetValue(programName, (int)browserEmulationVersion, RegistryValueKind.DWord);
                    }
                    else {
                        // Remove the value to reset browser emulation to default.
                        registryKey.DeleteValue(programName, false);
                    }
                    // This is true only when the key already exists, because OpenSubKey does not
                    // create it, so a missing key yields false.
                    result = true;
                }
            }
            catch (System.Security.SecurityException) {
            }
            catch (System.UnauthorizedAccessException) {
            }
            return result;
        }

        public static bool SetBrowserEmulationVersion() {
            int ieVersion = GetInternetExplorerMajorVersion();
            BrowserEmulationVersion emulationCode;
            // Any major version of 11 or above maps to Version11.
            if (ieVersion >= 11) {
                emulationCode = BrowserEmulationVersion.Version11;
            } else {
                switch (ieVersion) {
                    case 10:
                        emulationCode = BrowserEmulationVersion.Version10;
                        break;
                    case 9:
                        emulationCode = BrowserEmulationVersion.Version9;
                        break;
                    case 8:
                        emulationCode = BrowserEmulationVersion.Version8;
                        break;
                    // Versions below 8, including 0 when the version could not be read, fall back
                    // to Version7.
                    default:
                        emulationCode = BrowserEmulationVersion.Version7;
                        break;
                }
            }
            return SetBrowserEmulationVersion(emulationCode);
        }

        public static bool IsBrowserEmulationSet() {
            // A missing key or value reads as Default, so this stays false until a non-default
            // value has been stored.
            return GetBrowserEmulationVersion() != BrowserEmulationVersion.Default;
        }
    }
}
