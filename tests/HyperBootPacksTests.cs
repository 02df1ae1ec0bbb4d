using System.Collections.Generic;
using System.IO;
using Xunit;
using Constants = HyperBootPacks.Constants;

namespace Program.Tests
{
    public class HyperBootPacksTests
    {
        private const string Exe = "HyperBootPacks.exe";

        /// <summary>
        /// A working folder holding C:/Windows/Temp, which stands in for the Windows temp folder
        /// under MONO_IOMAP, with an older backup in it; returns the backup's path.
        /// </summary>
        private static string PrepareOlderBackup(ToolRun run)
        {
            string temp = Path.Combine(run.Root, "work", "C:", "Windows", "Temp");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, Constants.IniConfigFile), "older");
            return Path.Combine(temp, Constants.IniConfigFile);
        }

        private static void WriteInstallLocation(ToolRun run)
        {
            run.WriteKey(Constants.HYPERBOOT_REGISTRY, new Dictionary<string, string>
            {
                [Constants.INSTALL_LOCATION] = Path.Combine(run.Root, "install"),
            });
            // The install folder exists but holds no ini unless a test writes one.
            Directory.CreateDirectory(Path.Combine(run.Root, "install"));
        }

        [Fact]
        public void BackupReplacesTheOlderCopy()
        {
            using (var run = new ToolRun())
            {
                string backup = PrepareOlderBackup(run);
                WriteInstallLocation(run);
                File.WriteAllText(Path.Combine(run.Root, "install", Constants.IniConfigFile), "[HyperBoot]");

                // The work folder is the working folder, so the tool's Windows temp path lands in
                // the prepared folder.
                run.RunTool(Exe, Path.Combine(run.Root, "work"));

                // The older backup is overwritten, not kept beside the new copy.
                Assert.Equal("[HyperBoot]", File.ReadAllText(backup));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NoKeyOrNoIniLeavesTheOlderCopy(bool writeKey)
        {
            using (var run = new ToolRun())
            {
                string backup = PrepareOlderBackup(run);
                if (writeKey)
                {
                    WriteInstallLocation(run);
                }

                run.RunTool(Exe, Path.Combine(run.Root, "work"));

                // With no key, or a key but no ini, the older backup is neither replaced nor
                // deleted.
                Assert.Equal("older", File.ReadAllText(backup));
            }
        }
    }
}
