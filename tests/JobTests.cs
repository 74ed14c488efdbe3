using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Welraro.PrintSpoolCleaner;
using Xunit;

// Every test points SystemRoot at a folder of its own, so they must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintSpoolCleaner.Tests
{
    // The jobs, run as Main and MainForm run them, on a stand-in Windows folder with a Spooler
    // and job files made here. The log goes there too (XDG_DATA_HOME under Mono).
    public sealed class JobTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "spool-test-" + Guid.NewGuid().ToString("N"));

        public JobTests()
        {
            Environment.SetEnvironmentVariable("SystemRoot", _root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
            Directory.CreateDirectory(SpoolEngine.SpoolDirectory());
            Directory.CreateDirectory(Path.Combine(_root, "services"));
            Spooler = "Running";
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string Spooler
        {
            get { return File.ReadAllText(Path.Combine(_root, "services", "Spooler")).Trim(); }
            set { File.WriteAllText(Path.Combine(_root, "services", "Spooler"), value); }
        }

        private string[] MakeJobs()
        {
            string dir = SpoolEngine.SpoolDirectory();
            File.WriteAllBytes(Path.Combine(dir, "00042.SPL"), new byte[3072]);
            File.WriteAllBytes(Path.Combine(dir, "00042.SHD"), new byte[1024]);
            return Directory.GetFiles(dir);
        }

        private static int Main(params string[] args)
        {
            return (int)typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void HelpExitsZero()
        {
            Assert.Equal(0, Main("--help"));
        }

        [Fact]
        public void SilentDeletesJobsAndLeavesSpoolerRunning()
        {
            MakeJobs();
            Assert.Equal(0, Main("--silent"));
            Assert.Empty(Directory.GetFiles(SpoolEngine.SpoolDirectory()));
            Assert.Equal("Running", Spooler);
            Assert.Contains("已删除 2 个任务文件，释放 4.0 KB。", File.ReadAllText(Log.FilePath));
        }

        [Fact]
        public void RestartLeavesSpoolerRunning()
        {
            Spooler = "Stopped";
            Assert.Equal(0, Main("--restart"));
            Assert.Equal("Running", Spooler);
        }

        [Fact]
        public void CheckCountsJobs()
        {
            MakeJobs();
            Assert.Equal(0, Main("--check"));
            Assert.Contains("待清除任务：2 个文件（4.0 KB）", File.ReadAllText(Log.FilePath));
        }

        [Fact]
        public void CheckReportsWhatCannotBeRead()
        {
            Directory.Delete(SpoolEngine.SpoolDirectory());
            File.Delete(Path.Combine(_root, "services", "Spooler"));
            Assert.Equal(0, Main("--check"));
            string log = File.ReadAllText(Log.FilePath);
            Assert.Contains("打印服务：无法读取", log);
            Assert.Contains("目录状态：不存在", log);
        }

        [Fact]
        public void WindowShowsWaitingJobsAfterF5()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                MakeJobs();
                typeof(MainForm).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { new KeyEventArgs(Keys.F5) });
                Assert.Contains("2 个文件 · 4.0 KB", Texts(form));
                form.Close();
            }
        }

        [Fact]
        public void EmptyFolderIsSkippedWithoutTouchingTheService()
        {
            Spooler = "Stopped";
            SpoolResult result = SpoolEngine.Clean(delegate { });
            Assert.True(result.Success);
            Assert.True(result.Skipped);
            Assert.Equal("Stopped", Spooler);
        }

        [Fact]
        public void MissingSpoolerFailsTheClean()
        {
            string[] jobs = MakeJobs();
            File.Delete(Path.Combine(_root, "services", "Spooler"));
            SpoolResult result = SpoolEngine.Clean(delegate { });
            Assert.False(result.Success);
            Assert.NotEmpty(result.Error);
            Assert.Equal(jobs.Length, Directory.GetFiles(SpoolEngine.SpoolDirectory()).Length);
            Assert.Equal(1, Main("--silent"));
        }

        private static string[] Texts(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c.Text }.Concat(Texts(c))).ToArray();
        }
    }
}
