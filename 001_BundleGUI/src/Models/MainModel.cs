using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Net;
namespace BundleGUI.Models
{
    /// <summary>
    /// Version, Telemetry, Result and PlannedAction are the only values held in this object. Every
    /// other property reads or writes the engine's variables directly, so a value set here is seen
    /// at once by anything else reading the same engine.
    /// </summary>
    public class MainModel
    {
        public MainModel(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
            // Telemetry starts empty and its setter is private, so callers add pairs to this one
            // list rather than replacing it.
            this.Telemetry = new List<KeyValuePair<string, string>>();
        }
        /// <summary>
        /// Access to the bootstrapper application from the primary model.
        /// </summary>
        public BootstrapperApplication Bootstrapper { get; private set; }
        /// <summary>
        /// Access to the command-line arguments.
        /// </summary>
        public Command Command { get { return this.Bootstrapper.Command; } }

        /// <summary>
        /// Access to the engine.
        /// </summary>
        public Engine Engine { get { return this.Bootstrapper.Engine; } }

        /// <summary>
        /// Gets the list of key-value pairs collected as telemetry.
        /// </summary>
        public List<KeyValuePair<string, string>> Telemetry { get; private set; }
       /// <summary>
       /// Plain stored value with no engine backing; nothing in this class reads or writes it.
       /// </summary>
       public Int32 Result { get; set; }
        public Version Version
        {
            get
            {
                // The version is fetched only on the first read and then cached, so later changes
                // to WixBundleVersion in the engine are not picked up.
                if (null == this.version)
                {
                    this.version = this.Engine.VersionVariables[BurnBundleVersionVariable];
                }

                return version;
            }
        }
        public string InstallDirectory
        {
            get
            {
                // An absent variable gives null rather than "", so callers can tell "never set"
                // from an empty path.
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallDirectoryVariable))
                {
                    return null;
                }
                return this.Engine.StringVariables[BurnBundleInstallDirectoryVariable];
            }
            set
            {
               Engine.StringVariables[BurnBundleInstallDirectoryVariable] = value;
            }
        }

        public Boolean KeepSettings
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleKeepSettingsVariable))
                {
                    return false;
                }

                // Any stored text other than exactly "1", such as "true", "yes" or "0", reads as
                // false.
                return Engine.StringVariables[BurnBundleKeepSettingsVariable] == "1";
            }

            // Writing "1"/"0" keeps the value round-tripping through the getter's == "1" test.
            set { Engine.StringVariables[BurnBundleKeepSettingsVariable] = (value ? "1" : "0"); }
        }

        public String OSLanguage
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleOSLanguageVariable))
                {
                    // Falls back to "en_US" when the engine has no OSLanguage variable.
                    return "en_US";
                }

                return Engine.StringVariables[BurnBundleOSLanguageVariable];
            }
           set { Engine.StringVariables[BurnBundleOSLanguageVariable] = value; }
        }
        public String UninstallString
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleUninstallStringVariable))
                {
                    // Unlike InstallDirectory and LayoutDirectory, which return null when the
                    // variable is absent, this getter returns an empty string.
                    return "";
                }

                return Engine.StringVariables[BurnBundleUninstallStringVariable];
            }
            set { Engine.StringVariables[BurnBundleUninstallStringVariable] = value; }
        }
        public String ProductKey
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleProductKey))
                {
                    return "";
                }

                return Engine.StringVariables[BurnBundleProductKey];
            }
            set { Engine.StringVariables[BurnBundleProductKey] = value; }
        }

        public String ProductExistedVersion
        {
            get
            {
                if (IsNSISAipInstalled)
                {
                    String productExistedVersion = Engine.StringVariables[BurnBundleNSISProductExistedVersion];
                    Engine.StringVariables[BurnBundleProductExistedVersion] = productExistedVersion;
                }
                if (!Engine.StringVariables.Contains(BurnBundleProductExistedVersion))
                {
                    return "0.0.0.0";
                }

                return Engine.StringVariables[BurnBundleProductExistedVersion];
            }
            set { Engine.StringVariables[BurnBundleProductExistedVersion] = value; }
        }


        /// <summary>
        /// Unlike ProductExistedVersion, this getter copies nothing from another variable and reads
        /// only its own variable.
        /// </summary>
        public String Aip5ProductExistedVersion
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleNSISAip5ProductExistedVersion))
                {
                    return "0.0.0.0";
                }
                return Engine.StringVariables[BurnBundleNSISAip5ProductExistedVersion];
            }
            set {

                Engine.StringVariables[BurnBundleNSISAip5ProductExistedVersion] =value; }
        }
        public String HVProductExistedVersion
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleNSISHVProductExistedVersion))
                {
                    return "0.0.0.0";
                }

                return Engine.StringVariables[BurnBundleNSISHVProductExistedVersion];
            }
            set {  Engine.StringVariables[BurnBundleNSISHVProductExistedVersion]=value; }
        }
        public Boolean ReleaseBuild
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleReleaseBuild))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleReleaseBuild] == "1";
            }

            set { Engine.StringVariables[BurnBundleReleaseBuild] = value ? "1" : "0"; }
        }
        public Boolean IsOEMBuild
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleIsOEMBuild))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsOEMBuild] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsOEMBuild] = value ? "1" : "0"; }
        }

        public Boolean IsEUKey
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleIsEUKey))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsEUKey] == "1";
            }
            set { Engine.StringVariables[BurnBundleIsEUKey] = value ? "1" : "0"; }
        }

        public String LayoutDirectory
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleLayoutDirectoryVariable))
                {
                    return null;
                }

                return Engine.StringVariables[BurnBundleLayoutDirectoryVariable];
            }
            set { Engine.StringVariables[BurnBundleLayoutDirectoryVariable] = value; }
        }
        public String D1EncodedData
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleD1EncodedData))
                {
                    return "";
                }

                return Engine.StringVariables[BurnBundleD1EncodedData];
            }
            set { Engine.StringVariables[BurnBundleD1EncodedData] = value; }
        }

        public String S1EncodedData
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleS1EncodedData))
                {
                    return "";
                }

                return Engine.StringVariables[BurnBundleS1EncodedData];
            }
            set { Engine.StringVariables[BurnBundleS1EncodedData] = value; }
        }

        /// <summary>
        /// Write-only: the value is handed to the engine and cannot be read back through this
        /// model.
        /// </summary>
        public String KeyLangEncodedData
        {
            set { Engine.StringVariables[BurnBundleKeyLangEncodedData] = value; }
        }

        public Boolean IsNSISAipInstalled
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleNSISProductExistedVersion))
                {
                    return false;
                }
                return Engine.StringVariables[BurnBundleNSISProductExistedVersion] != "0.0.0.0";
            }
        }

        public Boolean IsNSISAip5Installed
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleNSISAip5ProductExistedVersion))
                {
                    return false;
                }
                // Same test as IsNSISAipInstalled, applied to the Aip5 version variable; nothing
                // reads it to drive a copy step.
                return Engine.StringVariables[BurnBundleNSISAip5ProductExistedVersion] != "0.0.0.0";
            }
        }

        public Boolean IsNSISHVInstalled
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleNSISHVProductExistedVersion))
                {
                    return false;
                }
                return Engine.StringVariables[BurnBundleNSISHVProductExistedVersion] != "0.0.0.0";
            }
        }

        public String WindowsInstallationType
        {
            get
            {
                // Unlike most getters, these three Windows properties read the variable without a
                // Contains check, so whatever the engine returns for an undefined name is passed
                // straight through.
                return Engine.StringVariables[BurnBundleWindowsInstallationType];
            }
        }

        public String WindowsProductSuite
        {
            get
            {
                return Engine.StringVariables[BurnBundleWindowsProductSuite];
            }
        }

        public String WindowsEditionID
        {
            get
            {
                return Engine.StringVariables[BurnBundleWindowsEditionID];
            }
        }

        public Boolean IsAgent
        {
            get
            {
                // Same NSIS copy step as ProductExistedVersion: while an NSIS install is detected,
                // each read first copies NSISIsAgent into IsAgent, overriding any value set
                // through the setter.
                if (IsNSISAipInstalled)
                {
                    String isAgent = Engine.StringVariables[BurnBundleNSISIsAgent];
                    Engine.StringVariables[BurnBundleIsAgent] = isAgent;
                }
                if (!Engine.StringVariables.Contains(BurnBundleIsAgent))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsAgent] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsAgent] = value ? "1" : "0"; }
        }

        public Boolean IsMountDriver
        {
            get
            {
                // Each read first copies NSISIsMountDriver over IsMountDriver while an NSIS
                // install is detected.
                if (IsNSISAipInstalled)
                {
                    String isMountDriver = Engine.StringVariables[BurnBundleNSISIsMountDriver];
                    Engine.StringVariables[BurnBundleIsMountDriver] = isMountDriver;
                }
                if (!Engine.StringVariables.Contains(BurnBundleIsMountDriver))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsMountDriver] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsMountDriver] = value ? "1" : "0"; }
        }

        public Boolean IsTaskTray
        {
            get
            {
                // Each read first copies NSISIsTaskTray over IsTaskTray while an NSIS install is
                // detected.
                if (IsNSISAipInstalled)
                {
                    String isTaskTray = Engine.StringVariables[BurnBundleNSISIsTaskTray];
                    Engine.StringVariables[BurnBundleIsTaskTray] = isTaskTray;
                }
                if (!Engine.StringVariables.Contains(BurnBundleIsTaskTray))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsTaskTray] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsTaskTray] = value ? "1" : "0"; }
        }

        public Boolean IsTrackingDriver
        {
            get
            {
                // Each read first copies NSISIsTrackingDriver over IsTrackingDriver while an NSIS
                // install is detected.
                if (IsNSISAipInstalled)
                {
                    String isTrackingDriver = Engine.StringVariables[BurnBundleNSISIsTrackingDriver];
                    Engine.StringVariables[BurnBundleIsTrackingDriver] = isTrackingDriver;
                }
                if (!Engine.StringVariables.Contains(BurnBundleIsTrackingDriver))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsTrackingDriver] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsTrackingDriver] = value ? "1" : "0"; }
        }

        public Boolean IsConsole
        {
            get
            {
                // Each read first copies NSISIsConsole over IsConsole while an NSIS install is
                // detected.
                if (IsNSISAipInstalled)
                {
                    String isConsole = Engine.StringVariables[BurnBundleNSISIsConsole];
                    Engine.StringVariables[BurnBundleIsConsole] = isConsole;
                }
                if (!Engine.StringVariables.Contains(BurnBundleIsConsole))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsConsole] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsConsole] = value ? "1" : "0"; }
        }

        public Boolean IsImageExplorer
        {
            get
            {
                // Each read first copies NSISIsImageExplorer over IsImageExplorer while an NSIS
                // install is detected.
                if (IsNSISAipInstalled)
                {
                    String isImageExplorer = Engine.StringVariables[BurnBundleNSISIsImageExplorer];
                    Engine.StringVariables[BurnBundleIsImageExplorer] = isImageExplorer;
                }
                if (!Engine.StringVariables.Contains(BurnBundleIsImageExplorer))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsImageExplorer] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsImageExplorer] = value ? "1" : "0"; }
        }

        public Boolean IsRemoveLog
        {
            get
            {
                // The removal flags have no NSIS copy step; each reads only its own variable, with
                // false when it is absent.
                if (!Engine.StringVariables.Contains(BurnBundleIsRemoveLog))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsRemoveLog] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsRemoveLog] = value ? "1" : "0"; }
        }

        public Boolean IsRemoveHistory
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleIsRemoveHistory))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsRemoveHistory] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsRemoveHistory] = value ? "1" : "0"; }
        }

        public Boolean IsRemoveSchedules
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleIsRemoveSchedules))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleIsRemoveSchedules] == "1";
            }

            set { Engine.StringVariables[BurnBundleIsRemoveSchedules] = value ? "1" : "0"; }
        }

        /// <summary>
        /// The Install* selection flags all use the plain pattern: false when absent, true only for
        /// "1", and "1"/"0" when written.
        /// </summary>
        public Boolean InstallAip
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallAip))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallAip] == "1";
            }
            set { Engine.StringVariables[BurnBundleInstallAip] = value ? "1" : "0"; }
        }

        public Boolean InstallRemoteConsole
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallRemoteConsole))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallRemoteConsole] == "1";
            }

            set { Engine.StringVariables[BurnBundleInstallRemoteConsole] = value ? "1" : "0"; }
        }

        public Boolean InstallOthers
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallOthers))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallOthers] == "1";
            }

            set { Engine.StringVariables[BurnBundleInstallOthers] = value ? "1" : "0"; }
        }

        public Boolean InstallBEBuilder
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallBEBuilder))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallBEBuilder] == "1";
            }

            set { Engine.StringVariables[BurnBundleInstallBEBuilder] = value ? "1" : "0"; }
        }

        public Boolean InstallReZoom
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallReZoom))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallReZoom] == "1";
            }

            set { Engine.StringVariables[BurnBundleInstallReZoom] = value ? "1" : "0"; }
        }

        public Boolean InstallAAS
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallAAS))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallAAS] == "1";
            }

            set { Engine.StringVariables[BurnBundleInstallAAS] = value ? "1" : "0"; }
        }
        public Boolean InstallHyperBoot
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleInstallHyperBoot))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleInstallHyperBoot] == "1";
            }

            set { Engine.StringVariables[BurnBundleInstallHyperBoot] = value ? "1" : "0"; }
        }

        public String TrackingARMRebootStr
        {
            get
            {
                // Read without a Contains check, like the Windows properties, so an undefined
                // variable gives whatever the engine returns.
                return Engine.StringVariables[BurnBundleTrackingARMRebootLocaleStr];
            }
            set { Engine.StringVariables[BurnBundleTrackingARMRebootLocaleStr] = value; }
        }

        public String FipsAlgorithmPolicyRegistry
        {
            get
            {
                return Engine.StringVariables[BurnBundleFipsAlgorithmPolicyRegistry];
            }
        }

        /// <summary>
        /// Read-only here, so the value can only come from the engine variable itself.
        /// </summary>
        public Boolean FipsAlgorithmPolicyEnabled
        {
            get
            {
                if (!Engine.StringVariables.Contains(BurnBundleFipsAlgorithmPolicyEnabled))
                {
                    return false;
                }

                return Engine.StringVariables[BurnBundleFipsAlgorithmPolicyEnabled] == "1";
            }
        }

        /// <summary>
        /// Gets and sets the planned launch action to pass back to the caller.
        /// </summary>
        public LaunchAction PlannedAction { get; set; }

        /// <summary>
        /// Creates a web request pre-configured to be used for bootstrapper communication.
        /// </summary>
        /// <param name="uri">URI for the request.</param>
        /// <returns>Returns a web request pre-configured to be used for bootstrapper communication.</returns>
        public HttpWebRequest CreateWebRequest(string uri)
        {
            // The cast assumes an http or https URI. WebRequest.Create returns other request types
            // for schemes such as ftp, and the cast would then throw.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
            request.UserAgent = "WixInstall" + this.Version.ToString();
            return request;
        }


        /// <summary>
        /// Backing field for Version; it is null until the first read.
        /// </summary>
        private Version version;

        // Names of useful variables built into the .bundle.
        private const string BurnBundleInstallDirectoryVariable = "InstallFolder";
        /// <summary>
        /// These names must match the variable names the bundle defines, because every lookup above
        /// goes through them.
        /// </summary>
        private const string BurnBundleLayoutDirectoryVariable = "WixBundleLayoutDirectory";
        private const string BurnBundleVersionVariable = "WixBundleVersion";
        private const string BurnBundleKeepSettingsVariable= "KeepSettings";
        private const string BurnBundleOSLanguageVariable = "OSLanguage";
        private const string BurnBundleUninstallStringVariable = "UninstallString";
        private const string BurnBundleD1EncodedData = "D1EncodedData";
        private const string BurnBundleS1EncodedData = "S1EncodedData";
        private const string BurnBundleKeyLangEncodedData = "KeyLangEncodedData";
        private const string BurnBundleNSISAipUninstaller = "NSISAipUninstaller";
        private const string BurnBundleProductKey = "ProductKey";
        private const string BurnBundleProductExistedVersion = "ProductExistedVersion";
        private const string BurnBundleReleaseBuild = "ReleaseBuild";
        private const string BurnBundleIsOEMBuild = "IsOEMBuild";
        private const string BurnBundleIsEUKey = "IsEUKey";

        private const string BurnBundleWindowsInstallationType = "WindowsInstallationType";
        private const string BurnBundleWindowsProductSuite = "WindowsProductSuite";
        private const string BurnBundleWindowsEditionID = "WindowsEditionID";

        private const string BurnBundleIsAgent = "IsAgent";
        private const string BurnBundleIsMountDriver = "IsMountDriver";
        private const string BurnBundleIsTaskTray = "IsTaskTray";
        private const string BurnBundleIsTrackingDriver= "IsTrackingDriver";
        private const string BurnBundleIsConsole = "IsConsole";
        private const string BurnBundleIsImageExplorer="IsImageExplorer";


        /// <summary>
        /// The Aip5 and HV version variables are read only by their own properties and are never
        /// copied into ProductExistedVersion.
        /// </summary>
        private const string BurnBundleNSISAip5ProductExistedVersion = "NSISAip5ProductExistedVersion";
        private const string BurnBundleNSISHVProductExistedVersion = "NSISHVProductExistedVersion";

        /// <summary>
        /// The NSIS-prefixed variables below are the sources copied into the plain variables while
        /// IsNSISAipInstalled is true.
        /// </summary>
        private const string BurnBundleNSISProductExistedVersion = "NSISProductExistedVersion";

        private const string BurnBundleNSISIsAgent = "NSISIsAgent";
        private const string BurnBundleNSISIsMountDriver = "NSISIsMountDriver";
        private const string BurnBundleNSISIsTaskTray = "NSISIsTaskTray";
        private const string BurnBundleNSISIsTrackingDriver = "NSISIsTrackingDriver";
        private const string BurnBundleNSISIsConsole = "NSISIsConsole";
        private const string BurnBundleNSISIsImageExplorer = "NSISIsImageExplorer";

        private const string BurnBundleIsRemoveLog = "IsRemoveLog";
        private const string BurnBundleIsRemoveHistory = "IsRemoveHistory";
        private const string BurnBundleIsRemoveSchedules = "IsRemoveSchedules";

        private const string BurnBundleInstallAip = "InstallAip";
        private const string BurnBundleInstallRemoteConsole = "InstallRemoteConsole";
        private const string BurnBundleInstallOthers = "InstallOthers";
        private const string BurnBundleInstallBEBuilder = "InstallBEBuilder";
        private const string BurnBundleInstallReZoom = "InstallReZoom";
        private const string BurnBundleInstallAAS= "InstallAAS";
        private const string BurnBundleInstallHyperBoot = "InstallHyperBoot";


        private const string BurnBundleTrackingARMRebootLocaleStr = "TrackingARMRebootLocaleStr";
        private const string BurnBundleFipsAlgorithmPolicyRegistry = "FipsAlgorithmPolicyRegistry";
        private const string BurnBundleFipsAlgorithmPolicyEnabled = "FipsAlgorithmPolicyEnabled";

    }
}
