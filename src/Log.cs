/*
 * Appends timestamped lines to app.log in a per-user folder. One lock keeps concurrent writers
 * from interleaving, and the file is deleted before a write once it passes 512 KB.
 */
using System;
using System.IO;
using System.Text;

namespace Welraro.PrintSpoolCleaner
{
    // Best-effort local log under the user profile. Every write is swallowed on
    // failure so logging can never interfere with clearing the spool.
    internal static class Log
    {
        private static readonly object Sync = new object();

        internal static string DirectoryPath
        {
            get
            {
                // Falls back to the temp directory when LocalApplicationData is empty, and returns
                // the temp directory itself if building the path throws.
                try
                {
                    string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(basePath))
                    {
                        basePath = Path.GetTempPath();
                    }
                    return Path.Combine(Path.Combine(basePath, "Welraro"), "打印机任务清除工具");
                }
                catch
                {
                    return Path.GetTempPath();
                }
            }
        }

        internal static string FilePath
        {
            get { return Path.Combine(DirectoryPath, "app.log"); }
        }

        internal static void Write(string message)
        {
            try
            {
                lock (Sync)
                {
                    // The folder is created on every write, so it is recreated if it is removed
                    // while the app runs.
                    Directory.CreateDirectory(DirectoryPath);
                    FileInfo info = new FileInfo(FilePath);
                    // 512 * 1024 is 524288 bytes, and the whole file is deleted rather than
                    // trimmed, so earlier history is lost and the next line starts a fresh file.
                    if (info.Exists && info.Length > 512 * 1024)
                    {
                        info.Delete();
                    }
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + message + Environment.NewLine;
                    File.AppendAllText(FilePath, line, Encoding.UTF8);
                }
            }
            catch
            {
                // Logging must never throw into the spool-clear path.
            }
        }
    }
}
