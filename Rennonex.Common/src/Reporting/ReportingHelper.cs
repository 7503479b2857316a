/*
 * Collects diagnostic data and sends automated bug reports. SendException resolves a source line
 * number for the exception and records it in the exception's Data under "ln". It then attaches the
 * tail of an optional log file and posts a ticket, discarding any failure from the post.
 * OperatingSystemInfo lazily fills one shared static dictionary from WMI queries through
 * UpdateOperatingSystemInfo. GetInstalledNetFrameworkVersions lists .NET Framework entries read
 * from the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using Rennonex.Common.Reporting.UVDesk;
using Rennonex.Debug;


// ReSharper disable once CheckNamespace
namespace Rennonex.Common.Reporting
{
    /// <summary>
    /// The reporting helper.
    /// </summary>
    public static class ReportingHelper
    {
        /// <summary>
        /// The variable used for thread locking.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// The operating system info.
        /// </summary>
        private static Dictionary<OsInfo, object> _operatingSystemInfo;

        /// <summary>
        /// Gets the current application version.
        /// </summary>
        /// <value>The current application version.</value>
        public static string AppVersion
        {
            // Null when there is no entry assembly, because of the null-conditional; otherwise the
            // version string is passed through RemoveFromEnd with ".0".
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version.ToString().RemoveFromEnd(".0");
        }

        /// <summary>
        /// Gets the operating system information.
        /// </summary>
        /// <value>
        /// The operating system information.
        /// </value>
        public static Dictionary<OsInfo, object> OperatingSystemInfo
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // A refresh runs again only while the dictionary is missing or empty, so a partial
                // fill left by a failed update counts as filled and is not retried.
                if ((_operatingSystemInfo == null) || (_operatingSystemInfo.Count == 0))
                    UpdateOperatingSystemInfo();

                // Returns the shared instance itself, not a copy, so a later
                // UpdateOperatingSystemInfo clears and refills what callers already hold.
                return _operatingSystemInfo;
            }
        }

        /// <summary>
        /// The operating system information categories.
        /// </summary>
        public enum OsInfo
        {
            /// <summary>
            /// The is administrator flag.
            /// </summary>
            IsAdmin,

            /// <summary>
            /// The operating system caption.
            /// </summary>
            OsCaption,

            /// <summary>
            /// The operating system version.
            /// </summary>
            OsVersion,

            /// <summary>
            /// The installed and enabled antiviruses.
            /// </summary>
            Antiviruses
        }

        /// <summary>
        /// Sends a UVDesk ticket with the exception data through a Web API and additionally the specified log file.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="logPath">The path to the log file or null.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SendException(Exception exception, string logPath = null)
        {
            int lineNumber;

            try
            {
                lineNumber = ProgramDatabaseManager.GetLineNumberFromException(exception);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                // -1 is the sentinel for an unresolved line number, so a lookup failure is logged
                // but does not stop the report.
                lineNumber = -1;
            }

            // Only a resolved number is stored, and an existing "ln" entry is overwritten, so
            // reporting the same exception twice keeps a single entry; the lock serializes these
            // writes.
            if (lineNumber > -1)
                lock (Locker)
                {
                    if (!exception.Data.Contains("ln"))
                        exception.Data.Add("ln", lineNumber);
                    else
                        exception.Data["ln"] = lineNumber;
                }

            var attachments = new List<UvDeskAttachment>();

            if (!string.IsNullOrEmpty(logPath) && File.Exists(logPath))
            {
                // The log is decoded and then re-encoded as UTF-8, so the size check below counts
                // the re-encoded bytes.
                var bytes = System.Text.Encoding.UTF8.GetBytes(File.ReadAllText(logPath, System.Text.Encoding.UTF8));
                // Example: with a 1,200,000-byte log, excess is 200,000, and bytes 200,000 to
                // 1,199,999 are copied, keeping the last 1,000,000 bytes.
                var excess = bytes.Length - UvDeskAttachment.AttachmentSizeThreshold;

                if (excess > 0)
                {
                    var buffer = new byte[UvDeskAttachment.AttachmentSizeThreshold];
                    Array.Copy(bytes, excess, buffer, 0, UvDeskAttachment.AttachmentSizeThreshold);
                    bytes = buffer;
                }

                // The attachment name is fixed as "Log.txt", whatever the source file is called.
                attachments.Add(new UvDeskAttachment("Log.txt", "text/plain", bytes));
            }

            // When AppVersion is null, string concatenation treats it as empty and the subject
            // ends in " ()".
            var ticket = new UvDeskTicket()
            {
                Subject = exception.Message + " (" + AppVersion + ")",
                Message = Log.FormatException(exception),
                Attachments = attachments,
                Type = UvDeskTicketTypes.AutomatedBugReport
            };

            // Any failure while posting is dropped without logging, so a failed report never
            // surfaces to the caller.
            try
            {
                new UvDeskClient().PostTicket(ticket);
            }
            catch { }
        }

        /// <summary>
        /// Updates the operating system information.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateOperatingSystemInfo()
        {
            if (_operatingSystemInfo == null)
                _operatingSystemInfo = new Dictionary<OsInfo, object>();

            // The instance is reused and cleared so a refresh replaces every entry; Add would
            // throw on keys left over from an earlier run.
            _operatingSystemInfo.Clear();

            try
            {
                // A default ManagementScope targets the local machine's default WMI namespace.
                var scope = new ManagementScope();
                var query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                using var searcher = new ManagementObjectSearcher(scope, query);
                using var collection = searcher.Get();

                // The admin flag is stored as the string "Yes" or "No", so values in this
                // dictionary are a mix of strings and a list.
                _operatingSystemInfo.Add(OsInfo.IsAdmin, IsUserAdministrator() ? "Yes" : "No");

                // Each instance is disposed after it is read; if the query returned two instances,
                // the second Add would throw on the duplicate key and go to the catch below.
                foreach (var operatingSystem in collection) using (operatingSystem)
                {
                    _operatingSystemInfo.Add(OsInfo.OsCaption, operatingSystem["Caption"].ToString());
                    _operatingSystemInfo.Add(OsInfo.OsVersion, operatingSystem["Version"].ToString());
                }

                // Antivirus products are queried from the SecurityCenter2 namespace, with the
                // local machine addressed by its name.
                using var antiVirusSearcher = new ManagementObjectSearcher(@"\\" + Environment.MachineName + @"\root\SecurityCenter2", "Select * from AntivirusProduct");
                using var antiVirusCollection = antiVirusSearcher.Get();

                var antiVirus = new List<string>();

                foreach (var product in antiVirusCollection) using (product)
                {
                    antiVirus.Add(product.GetPropertyValue("displayName").ToString());
                }

                // The list is stored even when it is empty.
                _operatingSystemInfo.Add(OsInfo.Antiviruses, antiVirus);
            }
            catch (Exception e)
            {
                // Entries added before the failure stay in the dictionary.
                Log.Error("Failed to get the operating system information", ProgramDatabaseManager.WithLineNumber(e));
            }
        }

        /// <summary>
        /// Determines whether the current user is an administrator.
        /// </summary>
        /// <returns>True, if the current user is an administrator, otherwise false.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsUserAdministrator()
        {
            try
            {
                // This checks the current process token, so a non-elevated process under UAC
                // normally reports false even for an administrator account.
                return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception)
            {
                // Any failure is treated as "not an administrator".
                return false;
            }
        }

        /// <summary>
        /// Gets a list of all the installed .NET Framework versions.
        /// </summary>
        /// <returns>A list of installed DotNet Framework versions.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetInstalledNetFrameworkVersions()
        {
            var result = new List<string>();

            // The 32-bit registry view is read.
            using (var ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (var versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // Only subkeys whose names start with "v" are treated as version entries.
                    if (!versionKeyName.StartsWith("v"))
                        continue;

                    using var versionKey = ndpKey.OpenSubKey(versionKeyName);
                    // Missing values default to "", which the checks below treat as absent.
                    var version = (string)versionKey.GetValue("Version", "");
                    var sp = versionKey.GetValue("SP", "").ToString();
                    var install = versionKey.GetValue("Install", "").ToString();

                    // A key without an Install value is listed as is. With Install "1" and an SP
                    // value, "v3.5" with Version "3.5.30729" and SP "1" gives "v3.5  3.5.30729
                    // SP1". Install "1" without SP adds nothing at this level.
                    if (install == "")
                    {
                        result.Add((versionKeyName + "  " + version).Trim());
                    }
                    else if ((sp != "") && (install == "1"))
                    {
                        result.Add((versionKeyName + "  " + version + " SP" + sp).Trim());
                    }

                    // A key with its own Version is complete; only a key without one is searched
                    // through its subkeys.
                    if (version != "")
                        continue;

                    foreach (var subKeyName in versionKey.GetSubKeyNames())
                    {
                        using var subKey = versionKey.OpenSubKey(subKeyName);
                        version = (string)subKey.GetValue("Version", "");

                        // When a subkey has no Version, sp keeps the parent's value.
                        if (version != "")
                            sp = subKey.GetValue("SP", "").ToString();

                        install = subKey.GetValue("Install", "").ToString();

                        if (install == "")
                        {
                            result.Add((versionKeyName + "  " + version).Trim());
                        }
                        else if ((sp != "") && (install == "1"))
                        {
                            // Trim removes the two leading spaces, so subkey entries are not
                            // indented in the result.
                            result.Add(("  " + subKeyName + "  " + version + " SP" + sp).Trim());
                        }
                        else if (install == "1")
                        {
                            result.Add(("  " + subKeyName + "  " + version).Trim());
                        }
                    }
                }
            }

            // Entries appear in the order the registry enumerates the subkeys.
            return result;
        }
    }
}
