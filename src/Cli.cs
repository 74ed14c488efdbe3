using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Welraro.PrintSpoolCleaner
{
    // Console output for the headless modes. The executable is a GUI (WinExe)
    // subsystem program, so --silent/--restart/--check attach to the parent
    // console when launched from a terminal; when double-clicked there is no
    // console and output is dropped (results are conveyed by the exit code).
    internal static class Cli
    {
        /// <summary>
        /// -1 is the Win32 value that means "attach to the parent process's console".
        /// </summary>
        private const int AttachParentProcess = -1;
        private static bool _consoleReady;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        // `--silent`: stop Print Spooler, clear the cache, start it again.
        internal static int Clean()
        {
            // Attach before the first Out so that the header reaches the terminal as well as the
            // log.
            AttachConsoleToParent();
            Out("打印机任务清除工具 " + Program.VersionText + "  静默清除");
            Out("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            SpoolResult result;
            try
            {
                // Any exception becomes exit code 1. The log gets the full exception and the
                // console gets only its message.
                result = SpoolEngine.Clean(Out);
            }
            catch (Exception ex)
            {
                Log.Write("cli clean failure: " + ex);
                Out("操作失败：" + ex.Message);
                return 1;
            }
            Out(result.Summary());
            Out("用时 " + result.Elapsed.TotalSeconds.ToString("0.0") + " 秒。");
            if (result.Success)
            {
                // A skipped clean still counts as success and returns 0.
                Out(result.Skipped ? "结果：无需清除（退出码 0）" : "结果：成功（退出码 0）");
                return 0;
            }
            Out("结果：失败（退出码 1）");
            return 1;
        }

        // `--restart`: restart the Print Spooler service only.
        internal static int Restart()
        {
            AttachConsoleToParent();
            Out("打印机任务清除工具 " + Program.VersionText + "  重启打印服务");
            SpoolResult result;
            try
            {
                result = SpoolEngine.RestartService(Out);
            }
            catch (Exception ex)
            {
                Log.Write("cli restart failure: " + ex);
                Out("操作失败：" + ex.Message);
                return 1;
            }
            if (result.Success)
            {
                Out("结果：打印服务已重启（退出码 0）");
                return 0;
            }
            Out("结果：失败 - " + result.Error);
            return 1;
        }

        // `--check`: report the print service status and spool cache size.
        internal static int Check()
        {
            AttachConsoleToParent();
            Out("打印机任务清除工具 " + Program.VersionText + "  打印状态");
            Out("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            try
            {
                SpoolSnapshot snapshot = SpoolEngine.Snapshot();
                Out("打印服务：" + (snapshot.ServiceFound ? snapshot.StatusText : "无法读取"));
                Out("缓存目录：" + snapshot.Directory);
                // The directory's existence is tested before access, and file counts are printed
                // only when the directory is readable.
                if (!snapshot.DirectoryExists)
                {
                    Out("目录状态：不存在");
                }
                else if (!snapshot.CanAccess)
                {
                    Out("目录状态：无法读取（需要管理员权限）");
                }
                else
                {
                    Out("待清除任务：" + snapshot.Files + " 个文件（" + Theme.FormatSize(snapshot.Bytes) + "）");
                }
                Out("已装打印机：" + snapshot.Printers + " 台");
                Out("管理员权限：" + (SpoolEngine.IsElevated() ? "是" : "否"));
                // This returns 0 even when the service or directory could not be read. Only an
                // exception from Snapshot gives 1.
                return 0;
            }
            catch (Exception ex)
            {
                Out("读取状态失败：" + ex.Message);
                return 1;
            }
        }

        // `--help` / `-h` / `--version`.
        internal static void Help()
        {
            AttachConsoleToParent();
            Out("打印机任务清除工具 " + Program.VersionText);
            Out("");
            Out("用法：");
            Out("  " + ExecutableName() + "            打开图形界面");
            Out("  " + ExecutableName() + " --silent   静默清除打印任务（退出码 0 成功 / 1 失败）");
            Out("  " + ExecutableName() + " --restart  只重启打印服务");
            Out("  " + ExecutableName() + " --check    查看打印服务与缓存状态");
            Out("");
            Out("清除流程：停止 Print Spooler → 删除打印缓存文件 → 重新启动服务。");
            Out("需要管理员权限；只清理打印缓存，不删除个人文件。");
        }

        private static string ExecutableName()
        {
            // If the assembly location lookup throws, the help text uses a fixed executable name.
            try { return Path.GetFileName(Assembly.GetExecutingAssembly().Location); }
            catch { return "打印机任务清除工具.exe"; }
        }

        // Attach to the parent terminal's console so stdout is visible when the
        // app is run from a command prompt. Safe to call repeatedly.
        private static void AttachConsoleToParent()
        {
            if (_consoleReady)
            {
                return;
            }
            // The flag is set before attaching, so a failed attach is not retried on later calls.
            _consoleReady = true;
            bool attached = false;
            try
            {
                attached = AttachConsole(AttachParentProcess);
            }
            catch
            {
                // Attaching is optional; output falls back to the writer below.
            }
            try
            {
                // The default is UTF-8 without a BOM, so redirected output starts with no preamble
                // bytes. When a console is attached, its own encoding is used so the Chinese text
                // shows correctly.
                Encoding enc = new UTF8Encoding(false);
                if (attached)
                {
                    try { enc = Console.OutputEncoding; }
                    catch { }
                }
                // stdout is rewrapped after attaching so that Console.Out targets the handle that
                // is now available. AutoFlush makes each line appear at once instead of being lost
                // at exit. stderr shares the same writer.
                StreamWriter writer = new StreamWriter(Console.OpenStandardOutput(), enc);
                writer.AutoFlush = true;
                Console.SetOut(writer);
                Console.SetError(writer);
            }
            catch
            {
                // stdout may be unavailable; writes will be no-ops.
            }
        }

        private static void Out(string message)
        {
            // Empty messages are not printed to the console. Every message, empty ones included,
            // is still passed to the log.
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    Console.WriteLine(message);
                }
                catch
                {
                    // Nowhere to write; the log file still captures it.
                }
            }
            Log.Write(message);
        }
    }
}
