/*
 * Checks that SdcHelpProvider keeps a help keyword per control and builds its HelpNamespace from
 * the module code, module version and keyword. On Unix with no DISPLAY set, the test starts its
 * own Xvfb on the first free display number from 90 and points DISPLAY at it. It removes the
 * server and its files in finally, whether or not the assertions passed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    public class HelpTests
    {
        [Fact]
        public void SdcHelpProvider_PointsHelpAtTopicOfModuleOnline()
        {
            // Mono's WinForms needs an X display: without one the test runs its own Xvfb (apt-get install xvfb; .ci/run installs it).
            Process xvfb = null;
            var display = 90;
            if (Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // An existing lock file marks a display number as taken, so the loop moves on to
                // the next free one.
                while (File.Exists($"/tmp/.X{display}-lock"))
                    display++;
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", $":{display} -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
                // Standard error is redirected and read asynchronously into an empty handler, so
                // the output is consumed and thrown away.
                xvfb.ErrorDataReceived += (s, e) => { };
                xvfb.BeginErrorReadLine();
                // Polls for the server's socket file up to 100 times, 100 ms apart (about 10
                // seconds at most), then carries on even if it never appears.
                for (int i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{display}"); i++)
                    Thread.Sleep(100);
                Environment.SetEnvironmentVariable("DISPLAY", $":{display}");
            }
            try
            {
                using (var control = new Control())
                using (var provider = new SdcHelpProvider { ModuleCode = "hm", ModuleVersion = "2024" })
                {
                    provider.SetHelpKeyword(control, "143502");

                    Assert.Equal("143502", provider.GetHelpKeyword(control));
                    // The namespace ends with the module code, a fixed segment, the module version
                    // and the keyword set just above.
                    Assert.Equal("https://help-portal.example/Help/hm/Lorvomex/2024/143502", provider.HelpNamespace);
                }
            }
            finally
            {
                if (xvfb != null)
                {
                    // Waits for the process to exit before deleting its lock and socket files, so
                    // later runs see the display number as free.
                    xvfb.Kill();
                    xvfb.WaitForExit();
                    File.Delete($"/tmp/.X{display}-lock");
                    File.Delete($"/tmp/.X11-unix/X{display}");
                }
            }
        }
    }
}
