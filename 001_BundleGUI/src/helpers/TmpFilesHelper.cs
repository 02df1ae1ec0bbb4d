/*
 * Manages a scratch directory under the machine-wide TMP folder. It creates the folder on demand,
 * copies embedded WPF resources into it by file name, and removes it recursively. Every path goes
 * through GetTmpFilesPath, so the folder exists before any file is written. GIFs are copied once
 * and reused, while dependency files are rewritten on every call.
 */
using BundleGUI.Constants;
using System;
using System.IO;
using System.Windows;

namespace BundleGUI.helpers
{
    public class TmpFilesHelper
    {
        /// <summary>
        /// Read once, when the type is initialised, from the machine-scope TMP variable rather than
        /// the current user's. If it is unset, Path.Combine throws ArgumentNullException in
        /// GetTmpFilesPath.
        /// </summary>
        private static string WIN_TEMP = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine);

        public static string GetTmpFilesPath()
        {
            var filesPath = Path.Combine(WIN_TEMP, PrineFen.TmpDirName);
            if (!Directory.Exists(filesPath))
            {
                Directory.CreateDirectory(filesPath);
            }
            return filesPath;
        }

        public static void DeleteTmpDir()
        {
            DeleteDirectory(GetTmpFilesPath());
        }

        /// <summary>
        /// Returns false for a blank path or a missing directory. Read-only attributes are cleared
        /// first because a recursive delete fails on read-only entries. An
        /// UnauthorizedAccessException gets one retry of both steps, and any other failure returns
        /// false.
        /// </summary>
        public static bool DeleteDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                return false;
            }
            try
            {
                RemoveReadOnlyAttributes(path);
                Directory.Delete(path, true);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                try
                {
                    RemoveReadOnlyAttributes(path);
                    Directory.Delete(path, true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets every nested file and folder to Normal, which clears hidden and system bits as well
        /// as read-only. Each entry's failure is ignored, so one locked item does not stop the
        /// rest.
        /// </summary>
        private static void RemoveReadOnlyAttributes(string path)
        {
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                catch (Exception) { }
            }
            foreach (string dir in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(dir);
                    di.Attributes = FileAttributes.Normal;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// An existing file of that name is returned as is, without comparing its content;
        /// otherwise the resource under Resources/images is written out.
        /// </summary>
        public static string SaveGifToTmpDir(string gifName)
        {
            var tmpGifPath = Path.Combine(GetTmpFilesPath(), gifName);
            if (File.Exists(tmpGifPath))
            {
                return tmpGifPath;
            }

            using (var stream = Application.GetResourceStream(new Uri($"pack://application:,,,/BundleGUI;component/Resources/images/{gifName}", UriKind.RelativeOrAbsolute)).Stream)
            {
                // Copied byte for byte, so every frame of an animation is kept.
                using (var file = File.Create(tmpGifPath))
                {
                    stream.CopyTo(file);
                }
            }
            return tmpGifPath;
        }

        /// <summary>
        /// Always deletes and rewrites the target from Resources/others, so the copy matches the
        /// embedded resource. The buffer is sized from the resource stream's Length.
        /// </summary>
        public static string CopyDepFilesIntoTmpDir(string fileName)
        {
            var tmpFilePath = Path.Combine(GetTmpFilesPath(), fileName);
            if (File.Exists(tmpFilePath))
            {
                File.Delete(tmpFilePath);
            }
            using (var stream = Application.GetResourceStream(new Uri($"pack://application:,,,/BundleGUI;component/Resources/others/{fileName}", UriKind.RelativeOrAbsolute)).Stream)
            {
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                File.WriteAllBytes(tmpFilePath, buffer);
            }
            return tmpFilePath;
        }
    }
}
