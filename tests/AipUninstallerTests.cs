using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Program.Tests
{
    public class AipUninstallerTests
    {
        private const string Exe = "AipUninstaller.exe";

        /// <summary>
        /// The uninstaller stand-in records the arguments it got, one a line, and then writes more
        /// output than a pipe holds.
        /// </summary>
        private static string Uninstaller(ToolRun run)
        {
            // seq 1 100000 prints about 589 KB, far more than a pipe buffer holds, so a tool that
            // waits for the exit before reading the output would hang here.
            return run.Script("uninstall.exe", "printf '%s\\n' \"$@\" > " + Path.Combine(run.Root, "args") + "; seq 1 100000");
        }

        /// <summary>
        /// A null leaves that value out of the key.
        /// </summary>
        private static void WriteProductKey(ToolRun run, string uninstall, string quietUninstall)
        {
            var values = new Dictionary<string, string>();
            if (uninstall != null) values[AipUninstaller.Constant.UNINSTALL_KEY] = uninstall;
            if (quietUninstall != null) values[AipUninstaller.Constant.QUIET_UNINSTALL_KEY] = quietUninstall;
            run.WriteKey(AipUninstaller.Constant.PRODUCT_REGISTRY, values);
        }

        [Fact]
        public void PlainRunStartsUninstallStringWithAipUninstall()
        {
            using (var run = new ToolRun())
            {
                string uninstaller = Uninstaller(run);
                WriteProductKey(run, uninstaller + " /X", uninstaller + " /Q");

                run.RunTool(Exe, run.Root);

                // The uninstall string's own arguments come first, and /AipUninstall is always
                // appended last.
                Assert.Equal(new[] { "/X", "/AipUninstall" }, File.ReadAllLines(Path.Combine(run.Root, "args")));
            }
        }

        [Fact]
        public void FirstSilentSwitchStartsQuietStringWithoutAnySilentSwitch()
        {
            using (var run = new ToolRun())
            {
                string uninstaller = Uninstaller(run);
                WriteProductKey(run, uninstaller + " /X", uninstaller + " /Q");

                run.RunTool(Exe, run.Root, "/S", "/norestart", "/log=/tmp/setup.log", "/s");

                // /S and /s are both dropped, and the other switches keep their order.
                Assert.Equal(new[] { "/Q", "/norestart", "/log=/tmp/setup.log", "/AipUninstall" }, File.ReadAllLines(Path.Combine(run.Root, "args")));
            }
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, null)]
        [InlineData(true, "/s")]
        public void MissingKeyOrValueSaysNotInstalledAndStartsNothing(bool writeKey, string argument)
        {
            using (var run = new ToolRun())
            {
                string uninstaller = Uninstaller(run);
                if (writeKey)
                {
                    // Holds only the value that the run doesn't choose.
                    WriteProductKey(run, argument == null ? null : uninstaller, argument == null ? uninstaller : null);
                }

                // A null argument becomes an empty one, which is a plain run.
                string output = run.RunTool(Exe, run.Root, argument ?? "");

                Assert.Contains("not installed", output);
                Assert.False(File.Exists(Path.Combine(run.Root, "args")));
            }
        }
    }
}
