using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace SilentImageUtilities
{
    public static class MapViewConstants
    {
        public const string APPNAME = "CALBEMEX MapView";
    }

    /// <summary>
    /// File systems a memory card can be formatted with.
    /// </summary>
    public enum FileSystem
    {
        FAT32
    }

    public enum FormatMethod
    {
        Full,
        Quick
    }

    /// <summary>
    /// Drive, window and folder functions shared by the program's parts.
    /// </summary>
    public static class GlobalFunctions
    {
        #region Data Members
            private static readonly string[] imageAndVideoExtensions = { ".jpg", ".jpeg", ".avi", ".mp4" };

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        #endregion

        #region methods
        public static string GetAppName()
        {
            return MapViewConstants.APPNAME;
        }

        /// <summary>
        /// The label of the drive that holds path; empty where none can be read.
        /// </summary>
        public static string GetVolumeLabel(string path)
        {
            try
            {
                return new DriveInfo(path).VolumeLabel;
            }
            catch (ArgumentException)
            {
                return String.Empty;
            }
            catch (IOException)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Runs the system's format command on the drive of path, keeping its label, and waits for it.
        /// </summary>
        public static void FormatDrive(string path, FileSystem fs, FormatMethod fm)
        {
            ProcessStartInfo si = new ProcessStartInfo("format.com",
                String.Format(CultureInfo.InvariantCulture, "{0} /FS:{1} /V:{2}{3} /Y",
                              path.Substring(0, 2), fs, GetVolumeLabel(path), fm == FormatMethod.Quick ? " /Q" : String.Empty));
            si.UseShellExecute = false;
            using (Process format = Process.Start(si))
            {
                format.WaitForExit();
            }
        }

        /// <summary>
        /// The handle of the top-level window with this title, or zero where there is none.
        /// </summary>
        public static IntPtr GetWindowHandle(string title)
        {
            return FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, title);
        }

        /// <summary>
        /// The user's ImageStorageFolder pref, else "CALBEMEX Images" in My Documents; it ends with a
        /// separator and is created when missing.
        /// </summary>
        public static string GetCurrentImageStorageFolder()
        {
            string folder = UserPrefs.GetInstance().Get("ImageStorageFolder",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CALBEMEX Images"));
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                folder += Path.DirectorySeparatorChar;
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A location is named by its folder.
        /// </summary>
        public static string GetLocation(string dir)
        {
            return Path.GetFileName(dir);
        }

        /// <summary>
        /// The .jpg, .jpeg, .avi and .mp4 files of path, in any case, sorted.
        /// </summary>
        public static string[] GetImageAndVideoFiles(string path, bool includeSubfolders)
        {
            string[] files = Array.FindAll(
                Directory.GetFiles(path, "*", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly),
                file => Array.IndexOf(imageAndVideoExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }
        #endregion
    }
}
