using BundleGUI.Models;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// MainModel over an engine that keeps its variables in memory, handed in as the Burn engine
    /// hands it: through BootstrapperApplicationFactory.
    /// </summary>
    public class MainModelTests
    {
        private readonly MemoryEngine engine = new MemoryEngine();
        private readonly MainModel model;

        public MainModelTests()
        {
            // The model is built through the factory, as the Burn engine would build it.
            this.model = new MainModel(TestBootstrapperApplication.Create(this.engine));
        }

        [Fact]
        public void FlagReadsTrueOnlyForOne()
        {
            // Only the exact text "1" reads as true, and "true" reads as false.
            this.engine.Variables["KeepSettings"] = "1";
            Assert.True(this.model.KeepSettings);
            this.engine.Variables["KeepSettings"] = "true";
            Assert.False(this.model.KeepSettings);

            this.model.IsRemoveLog = true;
            // Setting a flag writes "1" to the engine.
            Assert.Equal("1", this.engine.Variables["IsRemoveLog"]);
        }

        [Fact]
        public void UnsetVariablesGiveEachGettersDefault()
        {
            Assert.Null(this.model.InstallDirectory);
            Assert.Null(this.model.LayoutDirectory);
            Assert.Equal("en_US", this.model.OSLanguage);
            Assert.Equal("", this.model.UninstallString);
            Assert.Equal("", this.model.D1EncodedData);
            Assert.Equal("0.0.0.0", this.model.Aip5ProductExistedVersion);
            Assert.False(this.model.KeepSettings);
            Assert.False(this.model.IsNSISAipInstalled);
            Assert.Equal("0.0.0.0", this.model.ProductExistedVersion);
            Assert.False(this.model.IsAgent);
            Assert.False(this.model.IsMountDriver);
            Assert.False(this.model.IsTaskTray);
            Assert.False(this.model.IsTrackingDriver);
            Assert.False(this.model.IsConsole);
            Assert.False(this.model.IsImageExplorer);
        }

        [Fact]
        public void NsisInstallCopiesItsValuesOverTheBundles()
        {
            this.engine.Variables["ProductExistedVersion"] = "0.0.0.0";
            this.engine.Variables["IsAgent"] = "0";
            this.engine.Variables["NSISIsAgent"] = "1";

            this.engine.Variables["NSISProductExistedVersion"] = "0.0.0.0";
            Assert.Equal("0.0.0.0", this.model.ProductExistedVersion);
            Assert.False(this.model.IsAgent);

            // A real NSIS version replaces the bundle's values and also writes them back into the
            // engine variables.
            this.engine.Variables["NSISProductExistedVersion"] = "5.1.0.2";
            Assert.Equal("5.1.0.2", this.model.ProductExistedVersion);
            Assert.True(this.model.IsAgent);
            Assert.Equal("1", this.engine.Variables["IsAgent"]);
        }
    }
}
