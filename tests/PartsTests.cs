using System;
using System.Reflection;
using System.Windows.Forms;
using Welraro.PrintSpoolCleaner;
using Xunit;

namespace PrintSpoolCleaner.Tests
{
    public sealed class PartsTests
    {
        [Fact]
        public void FormatSizeStepsThroughUnits()
        {
            Assert.Equal("0 B", Theme.FormatSize(0));
            Assert.Equal("1023 B", Theme.FormatSize(1023));
            Assert.Equal("1.0 KB", Theme.FormatSize(1024));
            Assert.Equal("1.5 MB", Theme.FormatSize(1536L * 1024));
            Assert.Equal("2.0 GB", Theme.FormatSize(2L * 1024 * 1024 * 1024));
            Assert.Equal("2048.0 GB", Theme.FormatSize(2048L * 1024 * 1024 * 1024));
        }

        [Fact]
        public void ChromeButtonFiresOneClickPerClick()
        {
            using (Form form = new Form())
            {
                ChromeButton button = new ChromeButton();
                form.Controls.Add(button);
                form.Show();
                int clicks = 0;
                button.Click += delegate { clicks++; };
                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                IntPtr point = (IntPtr)((10 << 16) | 10);
                wndProc.Invoke(button, new object[] { Message.Create(button.Handle, 0x201, (IntPtr)1, point) });
                wndProc.Invoke(button, new object[] { Message.Create(button.Handle, 0x202, IntPtr.Zero, point) });
                Assert.Equal(1, clicks);
            }
        }
    }
}
