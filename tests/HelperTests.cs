using System;
using System.IO;
using System.Threading.Tasks;
using BundleGUI;
using BundleGUI.helpers;
using Xunit;

namespace Program.Tests
{
    public class TmpFilesHelperTests
    {
        [Fact]
        public void DeletesATreeWithReadOnlyEntries()
        {
            string root = Path.Combine(Path.GetTempPath(), "program-tests-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "sub", "a.txt"), "a");
            File.SetAttributes(Path.Combine(root, "sub", "a.txt"), FileAttributes.ReadOnly);
            // The file and its folder are both read-only, so the delete has to get past that
            // attribute for the tree to go.
            new DirectoryInfo(Path.Combine(root, "sub")).Attributes = FileAttributes.ReadOnly;

            Assert.True(TmpFilesHelper.DeleteDirectory(root));
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void BlankOrMissingPathGivesFalse()
        {
            // Whitespace, null and a missing folder give false rather than throwing.
            Assert.False(TmpFilesHelper.DeleteDirectory(" "));
            Assert.False(TmpFilesHelper.DeleteDirectory(null));
            Assert.False(TmpFilesHelper.DeleteDirectory(Path.Combine(Path.GetTempPath(), "program-tests-missing")));
        }
    }

    public class MD5HasherTests
    {
        [Fact]
        public void HashIsUppercaseHexAndVerifiesInEitherCase()
        {
            // Hashes come out as uppercase hex, and VerifyMD5Hash accepts lowercase.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Hasher.GetMD5Hash("abc"));
            Assert.True(MD5Hasher.VerifyMD5Hash("abc", "900150983cd24fb0d6963f7d28e17f72"));
            Assert.False(MD5Hasher.VerifyMD5Hash("abd", "900150983CD24FB0D6963F7D28E17F72"));
        }
    }

    public class CmdHelperTests
    {
        public CmdHelperTests()
        {
            string stubs = ToolRun.FindUp(Path.Combine("stubs", "bin"));
            // xUnit builds a new instance for every test, so the check keeps the stubs from being
            // prepended again. Putting them first makes their commands shadow the system's.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs))
            {
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
        }

        [Fact]
        public void CommandsWritingMoreThanAPipeHoldsStillEnd()
        {
            // Both streams flood. The 30-second wait turns a deadlock into a failure instead of a
            // hung run.
            var exitCode = Task.Run(() => CmdHelper.RunCmdGetExitCode("sh -c \"seq 1 100000; seq 1 100000 >&2; exit 3\""));
            Assert.True(exitCode.Wait(30000), "RunCmdGetExitCode did not end");
            Assert.Equal(3, exitCode.Result);

            // The stderr flood must not reach the result, which is stdout only.
            var result = Task.Run(() => CmdHelper.RunCmdGetResult("sh -c \"seq 1 100000 >&2; echo done\""));
            Assert.True(result.Wait(30000), "RunCmdGetResult did not end");
            Assert.Equal("done", result.Result.Trim());
        }
    }
}
