using System;
using System.Windows.Forms;

namespace Welraro.PrintSpoolCleaner
{
    internal static class Program
    {
        internal const string VersionText = "v1.0";

        // Console modes return their exit code; with no argument the window opens.
        [STAThread]
        static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : string.Empty;
            switch (mode)
            {
                case "--silent":
                    return Cli.Clean();
                case "--restart":
                    return Cli.Restart();
                case "--check":
                    return Cli.Check();
                case "--help":
                case "-h":
                case "--version":
                    Cli.Help();
                    return 0;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            return 0;
        }
    }
}
