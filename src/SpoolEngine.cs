using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;

namespace Welraro.PrintSpoolCleaner
{
    // The print state as read at one moment. A part that can't be read is reported, not thrown.
    internal sealed class SpoolSnapshot
    {
        public bool ServiceFound;
        public ServiceControllerStatus Status;
        public string StatusText;
        public string Directory;
        public bool DirectoryExists;
        public bool CanAccess;
        public int Files;
        public long Bytes;
        public int Printers;
    }

    // The outcome of a clean or a service restart.
    internal sealed class SpoolResult
    {
        public bool Success;
        public bool Skipped;
        public string Error = string.Empty;
        public int Deleted;
        public int Failed;
        public long Bytes;
        public TimeSpan Elapsed;

        public string Summary()
        {
            if (Skipped)
            {
                return "缓存目录为空，打印服务未受影响。";
            }
            string text = "已删除 " + Deleted + " 个任务文件，释放 " + Theme.FormatSize(Bytes) + "。";
            if (Failed > 0)
            {
                text += Failed + " 个文件无法删除。";
            }
            return string.IsNullOrEmpty(Error) ? text : text + Error;
        }
    }

    // Stops Print Spooler, deletes the job files in its spool folder and starts it again.
    internal static class SpoolEngine
    {
        private const string ServiceName = "Spooler";
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);

        // Where Windows keeps waiting print jobs (.SPL and .SHD files).
        public static string SpoolDirectory()
        {
            string root = Environment.GetEnvironmentVariable("SystemRoot");
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            }
            return Path.Combine(root, "System32", "spool", "PRINTERS");
        }

        public static SpoolSnapshot Snapshot()
        {
            SpoolSnapshot snapshot = new SpoolSnapshot();
            try
            {
                using (ServiceController service = new ServiceController(ServiceName))
                {
                    snapshot.Status = service.Status;
                    snapshot.ServiceFound = true;
                }
            }
            catch (Exception)
            {
                // Not installed, or the service control manager can't be read.
            }
            snapshot.StatusText = snapshot.ServiceFound ? StatusText(snapshot.Status) : "未找到";

            snapshot.Directory = SpoolDirectory();
            snapshot.DirectoryExists = Directory.Exists(snapshot.Directory);
            if (snapshot.DirectoryExists)
            {
                try
                {
                    foreach (FileInfo file in new DirectoryInfo(snapshot.Directory).GetFiles())
                    {
                        snapshot.Files++;
                        snapshot.Bytes += file.Length;
                    }
                    snapshot.CanAccess = true;
                }
                catch (Exception)
                {
                    // Without administrator rights Windows denies the listing.
                }
            }

            try
            {
                snapshot.Printers = PrinterSettings.InstalledPrinters.Count;
            }
            catch (Exception)
            {
                // No print system to ask.
            }
            return snapshot;
        }

        public static SpoolResult Clean(Action<string> log)
        {
            Stopwatch watch = Stopwatch.StartNew();
            SpoolResult result = new SpoolResult();
            string stage = "无法读取缓存目录：";
            try
            {
                FileInfo[] files = new DirectoryInfo(SpoolDirectory()).GetFiles();
                if (files.Length == 0)
                {
                    result.Success = true;
                    result.Skipped = true;
                    return result;
                }
                log("发现 " + files.Length + " 个任务文件。");

                using (ServiceController service = new ServiceController(ServiceName))
                {
                    stage = "停止打印服务失败：";
                    ChangeService(service, false, log);

                    foreach (FileInfo file in files)
                    {
                        try
                        {
                            long length = file.Length;
                            file.Delete();
                            result.Deleted++;
                            result.Bytes += length;
                        }
                        catch (Exception ex)
                        {
                            result.Failed++;
                            log("无法删除 " + file.Name + "：" + ex.Message);
                        }
                    }
                    log("已删除 " + result.Deleted + " 个任务文件。");

                    stage = "启动打印服务失败：";
                    ChangeService(service, true, log);
                }
                result.Success = result.Failed == 0;
            }
            catch (Exception ex)
            {
                result.Error = stage + ex.Message;
            }
            finally
            {
                result.Elapsed = watch.Elapsed;
            }
            return result;
        }

        public static SpoolResult RestartService(Action<string> log)
        {
            Stopwatch watch = Stopwatch.StartNew();
            SpoolResult result = new SpoolResult();
            string stage = "停止打印服务失败：";
            try
            {
                using (ServiceController service = new ServiceController(ServiceName))
                {
                    ChangeService(service, false, log);
                    stage = "启动打印服务失败：";
                    ChangeService(service, true, log);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Error = stage + ex.Message;
            }
            result.Elapsed = watch.Elapsed;
            return result;
        }

        public static bool IsElevated()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static bool OpenPrinterSettings()
        {
            return Launch("control.exe", "printers");
        }

        public static bool OpenFolder(string path)
        {
            return Launch("explorer.exe", "\"" + path + "\"");
        }

        private static bool Launch(string fileName, string arguments)
        {
            try
            {
                using (Process.Start(fileName, arguments))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Write("launch " + fileName + " failed: " + ex.Message);
                return false;
            }
        }

        // Stops or starts the service and waits until it is in that state.
        private static void ChangeService(ServiceController service, bool run, Action<string> log)
        {
            ServiceControllerStatus wanted = run ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            if (service.Status == wanted)
            {
                log(run ? "打印服务已在运行。" : "打印服务已停止。");
                return;
            }
            log(run ? "正在启动打印服务 ..." : "正在停止打印服务 ...");
            if (run)
            {
                service.Start();
            }
            else
            {
                service.Stop();
            }
            service.WaitForStatus(wanted, ServiceTimeout);
            log(run ? "打印服务已启动。" : "打印服务已停止。");
        }

        private static string StatusText(ServiceControllerStatus status)
        {
            switch (status)
            {
                case ServiceControllerStatus.Running: return "运行中";
                case ServiceControllerStatus.Stopped: return "已停止";
                case ServiceControllerStatus.StartPending: return "正在启动";
                case ServiceControllerStatus.StopPending: return "正在停止";
                case ServiceControllerStatus.Paused: return "已暂停";
                case ServiceControllerStatus.PausePending: return "正在暂停";
                default: return "正在继续";
            }
        }
    }
}
