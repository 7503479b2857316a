/*
 * Static file-system helpers. One looks up free space by path root, and a check built on it throws
 * when space runs short. A delete retries itself on IO errors. Temp file names are built from a
 * fresh GUID inside a per-user local application-data folder. Numbering probes find the first
 * unused index for a file or directory name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rennonex.Localization;
using Rennonex.Shared;

namespace Rennonex.Common
{
    public class FileSystemUtil
    {
        /// <summary>
        /// Compares the path's root with the names of the ready drives. It returns -1 when no drive
        /// matches and long.MaxValue when the path has no root, as with a relative path.
        /// </summary>
        public static long GetTotalFreeSpace(string filePath)
        {
            string driveName = Path.GetPathRoot(filePath);
            if (!string.IsNullOrEmpty(driveName))
            {
                foreach (var drive in DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.Name == driveName))
                {
                    return drive.TotalFreeSpace;
                }

                return -1;
            }

            return long.MaxValue;
        }

        public static void AssertFreeSpace(long spaceRequired, string destinationPath)
        {
            // Uses <=, so free space exactly equal to the requirement still throws. A -1 from an
            // unmatched drive fails for any non-negative requirement.
            if (GetTotalFreeSpace(destinationPath) <= spaceRequired)
            {
                throw new Exception(string.Format(Strings.ThereIsNotEnoughSpaceOnTheDisk, spaceRequired.ToFileSize(true)));
            }
        }

        public static bool SafeDeleteFile(string path, int attempt = 0)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                File.Delete(path);
                return true;
            }
            catch (IOException)
            {
                // An IOException schedules a retry three seconds later, up to five more attempts.
                // The retry's result is never observed, so this call still returns false.
                if (attempt < 5)
                {
                    Task.Delay(TimeSpan.FromSeconds(3)).ContinueWith(task => SafeDeleteFile(path, ++attempt));
                }
            }
            catch
            {
            }

            return false;
        }

        public static string GetTempFileName(string extension = null, string basePath = null)
        {
            var path = basePath ?? GetApplicationTempFolderPath();
            return Path.Combine(path, CreateFileName(extension));
        }

        public static string GetApplicationTempFolderPath()
        {
            // The folder is created on first use, so callers can write into the returned path
            // directly.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SP.lsv, SP.kz);

            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        internal static int GetIndexForFileNameIfSameAlreadyExists(string fileName, int index = 1)
        {
            // Probes index 1, 2, 3 and so on until the name formatted through SP.GKG does not
            // exist, then returns that first free index.
            if (File.Exists(Path.Combine(Path.GetDirectoryName(fileName), string.Format(SP.GKG, Path.GetFileNameWithoutExtension(fileName), index, Path.GetExtension(fileName)))))
            {
                return GetIndexForFileNameIfSameAlreadyExists(fileName, ++index);
            }

            return index;
        }

        internal static int GetIndexForDirectoryIfSameAlreadyExists(string directoryName, int index = 1)
        {
            // Expects at least one backslash in the name. With none, Substring receives a length
            // of -1 and throws.
            var indexOfBackslash = directoryName.LastIndexOf('\\');

            var prefix = directoryName.Substring(0, indexOfBackslash);
            var dirName = directoryName.Substring(indexOfBackslash + 1);

            // The directory name is cleaned with the SP.nk pattern before the index is formatted
            // onto it.
            dirName = Regex.Replace(dirName, SP.nk, string.Empty);

            var path = Path.Combine(prefix, string.Format(SP.mfF, dirName, index));

            if (Directory.Exists(path))
            {
                // Recurses with the next index until no directory exists at the formatted path.
                return GetIndexForDirectoryIfSameAlreadyExists(path, ++index);
            }

            return index;

        }

        protected static string CreateFileName(string extension)
        {
            var newGuid = Guid.NewGuid();
            var fileName = newGuid.ToString().Replace(SP.fJ, string.Empty);

            // A null or blank extension falls back to the SP.lJ suffix.
            if (string.IsNullOrWhiteSpace(extension))
            {
                return fileName + SP.lJ;
            }
            return fileName + SP.U3 + extension;
        }
    }
}
