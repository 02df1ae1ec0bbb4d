using System.Collections.Generic;
using System.IO;
using Xunit;
using Constant = iSCSIUninstaller.Constant;

namespace Program.Tests
{
    public class ISCSIUninstallTests
    {
        private const string Exe = "iSCSIUninstall.exe";
        /// <summary>
        /// /fix155 moves this key under ServiceKeyTmp while the uninstaller runs.
        /// </summary>
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\PriteFen\ISCSI";
        private const string ServiceKeyTmp = @"SYSTEM\CurrentControlSet\Services\PriteFen_tmp";

        /// <summary>
        /// USED_APPLICATION starts at "1" so a test can see it cleared or kept.
        /// </summary>
        private static void WriteProductKey(ToolRun run, string uninstaller, string version = "1.0.2.155")
        {
            run.WriteKey(Constant.ISCSI_REGISTRY, new Dictionary<string, string>
            {
                [Constant.UNINSTALL_KEY] = uninstaller,
                [Constant.DISPLAY_VERSION] = version,
                [Constant.USED_APPLICATION] = "1",
                [Constant.INSTALL_LOCATION] = Path.Combine(run.Root, "install"),
            });
        }

        [Theory]
        [InlineData("/a /b", true)]
        [InlineData("/a /skip", false)]
        public void RunPassesEveryArgumentUnlessSkipped(string arguments, bool started)
        {
            using (var run = new ToolRun())
            {
                string args = Path.Combine(run.Root, "args");
                // The uninstaller also writes more output than a pipe holds.
                WriteProductKey(run, run.Script("uninstall.exe", "echo \"$*\" > " + args + "; seq 1 100000"));

                run.RunTool(Exe, run.Root, arguments);

                // /skip starts no uninstaller at all.
                Assert.Equal(started, File.Exists(args));
                if (started)
                {
                    Assert.Equal(arguments, File.ReadAllText(args).Trim());
                }
            }
        }

        [Fact]
        public void ForceClearsUsedApplicationBeforeTheUninstallerRuns()
        {
            using (var run = new ToolRun())
            {
                // Mono writes a changed key to its store 3 seconds after the change (Windows at
                // once), so the uninstaller looks after 4 seconds.
                string seen = Path.Combine(run.Root, "seen.xml");
                string productValues = Path.Combine(run.KeyDir(Constant.ISCSI_REGISTRY), "values.xml");
                WriteProductKey(run, run.Script("uninstall.exe", "sleep 4; cp \"" + productValues + "\" " + seen));

                run.RunTool(Exe, run.Root, "/force");

                // The "0" must already be in the store the uninstaller copied, so the value was
                // cleared before it started and not afterwards.
                Assert.Equal("0", ToolRun.ReadValues(seen)[Constant.USED_APPLICATION]);
            }
        }

        [Fact]
        public void Fix155KeepsTheServiceKeyAcrossTheUninstall()
        {
            using (var run = new ToolRun())
            {
                var service = new Dictionary<string, string> { ["ImagePath"] = @"system32\drivers\iscsi.sys", ["Start"] = "3" };
                run.WriteKey(ServiceKey, service);
                Directory.CreateDirectory(Path.Combine(run.Root, "install"));
                // A real uninstaller removes its folder and its service key.
                string saved = Path.Combine(run.Root, "saved.xml");
                // The copy taken while the uninstaller runs shows the key was already set aside
                // under ServiceKeyTmp. Removing the parent PriteFen key deletes the original.
                WriteProductKey(run, run.Script("uninstall.exe",
                    "cp \"" + Path.Combine(run.KeyDir(ServiceKeyTmp + @"\ISCSI"), "values.xml") + "\" " + saved + "\n"
                    + "rm -rf " + Path.Combine(run.Root, "install") + " " + Directory.GetParent(run.KeyDir(ServiceKey)).FullName));

                run.RunTool(Exe, run.Root, "/fix155");

                Assert.Equal(service, ToolRun.ReadValues(saved));
                // After the run the original key is back with the same values, the temporary key
                // is gone, and USED_APPLICATION is "1" again.
                Assert.Equal(service, run.ReadKey(ServiceKey));
                Assert.Null(run.ReadKey(ServiceKeyTmp));
                Assert.Equal("1", run.ReadKey(Constant.ISCSI_REGISTRY)[Constant.USED_APPLICATION]);
            }
        }

        [Theory]
        [InlineData("1.0.2.16", true)]
        [InlineData("1.0.10.0", false)]
        public void Fix155KeepsTheServiceKeyAsideOnlyUpToTheIssueVersion(string version, bool keptAside)
        {
            using (var run = new ToolRun())
            {
                run.WriteKey(ServiceKey, new Dictionary<string, string> { ["Start"] = "3" });
                string seen = Path.Combine(run.Root, "seen");
                // seen is only created when the temporary key exists while the uninstaller runs.
                WriteProductKey(run, run.Script("uninstall.exe", "test -d \"" + run.KeyDir(ServiceKeyTmp) + "\" && touch " + seen), version);

                run.RunTool(Exe, run.Root, "/fix155");

                Assert.Equal(keptAside, File.Exists(seen));
            }
        }
    }
}
