using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Program.Tests.TestBootstrapperApplication))]

namespace Program.Tests
{
    /// <summary>
    /// The bootstrapper application that App.config names for BootstrapperApplicationFactory.
    /// </summary>
    public class TestBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// The factory finds TestBootstrapperApplication through the assembly attribute above and
        /// App.config.
        /// </summary>
        public static TestBootstrapperApplication Create(MemoryEngine engine)
        {
            Command command = new Command();
            return (TestBootstrapperApplication)new BootstrapperApplicationFactory().Create(engine, ref command);
        }

        /// <summary>
        /// Nothing runs, because the tests only use the model's access to the engine.
        /// </summary>
        protected override void Run()
        {
        }
    }

    /// <summary>
    /// The engine's part for the tests: string variables kept in memory, answered as the Burn
    /// engine answers them.
    /// </summary>
    public class MemoryEngine : IBootstrapperEngine
    {
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_NOTFOUND = unchecked((int)0x80070490);

        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value;
            // An unknown name answers E_NOTFOUND, which the model's getters treat as unset.
            if (!this.Variables.TryGetValue(wzVariable, out value))
            {
                return E_NOTFOUND;
            }
            // pcchValue is the buffer size in characters and must leave room for the null. A value
            // of "1" needs 2, so passing 1 gets E_MOREDATA with pcchValue set to 1.
            if (pcchValue <= value.Length)
            {
                pcchValue = value.Length;
                return E_MOREDATA;
            }
            // The characters are copied followed by the terminating null.
            Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
            // On success pcchValue is the length without the null.
            pcchValue = value.Length;
            return 0;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            // The value is read as UTF-16 up to its null.
            this.Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        /// <summary>
        /// Numeric and version lookups always answer not found, so string variables are the only
        /// kind that exist here.
        /// </summary>
        public int GetVariableNumeric(string wzVariable, out long pllValue) { pllValue = 0; return E_NOTFOUND; }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { pqwValue = 0; return E_NOTFOUND; }
        /// <summary>
        /// Calls the tests don't expect throw, so reaching one fails the test. Log and
        /// CloseSplashScreen do nothing.
        /// </summary>
        public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotSupportedException();
        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
        public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
        public void Log(LogLevel level, string wzMessage) { }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
        public void CloseSplashScreen() { }
        public void Detect(IntPtr hwndParent) => throw new NotSupportedException();
        public void Plan(LaunchAction action) => throw new NotSupportedException();
        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
        public void Apply(IntPtr hwndParent) => throw new NotSupportedException();
        public void Quit(int dwExitCode) => throw new NotSupportedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
    }
}
