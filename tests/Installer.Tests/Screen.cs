using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// An X display of its own (Xvfb) for the installer's folder picker, which xdotool types into
    /// as a user does.
    /// </summary>
    public sealed class Screen : IDisposable
    {
        readonly Process xvfb;
        public readonly string Display;
        string picker = "";

        public Screen()
        {
            xvfb = Start("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24", null);
            var number = xvfb.StandardOutput.ReadLineAsync();
            if (!number.Wait(10000)) { Dispose(); Assert.Fail("Xvfb did not start."); }
            Display = ":" + number.Result;
        }

        /// <summary>Waits for the next picker to open, gives it the keyboard and types the keys (xdotool's names); false if none opened.</summary>
        public bool Type(string keys)
        {
            for (DateTime end = DateTime.Now.AddSeconds(20); ; Thread.Sleep(100))
            {
                string next = Xdotool("search --onlyvisible --name \"^Browse For Folder$\"").Split('\n').FirstOrDefault(w => w != "" && w != picker);
                if (next != null) { picker = next; break; }
                if (DateTime.Now > end) return false;
            }
            Xdotool("windowfocus --sync " + picker + " sleep 0.5 key --delay 100 " + keys);
            return true;
        }

        string Xdotool(string arguments)
        {
            using (Process process = Start("xdotool", arguments, Display))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(10000)) { process.Kill(); Assert.Fail("xdotool hung: " + arguments); }
                return output.Result.Trim();
            }
        }

        static Process Start(string program, string arguments, string display)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            if (display != null) start.EnvironmentVariables["DISPLAY"] = display;
            return Process.Start(start);
        }

        public void Dispose() { if (!xvfb.HasExited) xvfb.Kill(); xvfb.WaitForExit(); xvfb.Dispose(); }
    }
}
