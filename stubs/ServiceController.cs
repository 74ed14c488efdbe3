// Stand-in for Windows' service control manager (System.ServiceProcess), which no machine here
// has. Built in place of the System.ServiceProcess reference where $(OS) is not Windows_NT.
// Each service's status is kept in the file %SystemRoot%/services/<name>, so every process sees
// the same state; a service without such a file is not installed.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        private string StatusFile
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("SystemRoot") ?? string.Empty, "services", _name); }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(StatusFile))
                {
                    throw new InvalidOperationException("Service " + _name + " was not found on computer '.'.");
                }
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StatusFile).Trim());
            }
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("Cannot stop " + _name + " service on computer '.'.");
            }
            File.WriteAllText(StatusFile, ServiceControllerStatus.Stopped.ToString());
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("Cannot start service " + _name + " on computer '.'.");
            }
            File.WriteAllText(StatusFile, ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed > timeout)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }
    }
}
