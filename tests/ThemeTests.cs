using Welraro.PrintSpoolCleaner;
using Xunit;

namespace PrintSpoolCleaner.Tests
{
    public sealed class ThemeTests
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
    }
}
