/*
 * Holds the installer window's shared state and links the child view models, which the constructor
 * builds with a reference back to this instance. Most component and mode properties read and write
 * MainBA.Model directly. Each setter raises the names of the computed properties that depend on
 * it, such as RequireInstallSize, InstallDirectory, EnableComponents and IsEnableCancelBtn, so
 * bindings refresh. The component setters also keep dependencies consistent: dropping the agent
 * drops its drivers, and choosing a driver turns the agent on. Close and cancel are exposed as
 * lazily built commands, and cancel is allowed only while the install state is Applying.
 */
using System;
using BundleGUI.Enums;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using BundleGUI.Activation.Enums;
using BundleGUI.Activation;

namespace BundleGUI.ViewModels {
    public class MainViewModel : PropertyNotifyBase {
        private ICommand cancelCommand;
        private ICommand closeCommand;

        /// <summary>
        /// Set only through the Canceled property, which the cancel command fills from the user's
        /// answer to the confirmation.
        /// </summary>
        private bool canceled = false;

        private InstallationState installState;

        private DetectionState detectState;

        private bool isLinuxKey = false;

        private bool isKeyValid = false;

        private bool isClusterKey = false;

        /// <summary>
        /// Flags for which operation is running. Each setter raises IsEnableCancelBtn, which reads
        /// them.
        /// </summary>
        private bool _isExcuteInstall = false;

        private bool _isExcuteModify = false;

        private bool _isExcuteUpgrade = false;

        private bool _isExcuteUninstall = false;

        /// <summary>
        /// Each child receives this instance as its back-reference. The key page is reached through
        /// InstallationViewModel.KeyVerifyViewModel, as EnableComponents does.
        /// </summary>
        public MainViewModel() {
            InstallationViewModel = new InstallationViewModel(this);
            ProgressViewModel = new ProgressViewModel(this);
            UpdateViewModel = new UpdateViewModel(this);
        }

        public InstallationViewModel InstallationViewModel { get; private set; }
        public ProgressViewModel ProgressViewModel { get; private set; }
        public UpdateViewModel UpdateViewModel { get; private set; }
		public IntPtr ViewWindowHandle { get; set; }
        private bool isNotTrialKey = true;

        /// <summary>
        /// Built on first access and reused afterwards. It closes MainBA.View without confirmation,
        /// and no CanExecute delegate is passed.
        /// </summary>
        public ICommand CloseCommand {
            get {
                if (closeCommand == null) {
                    closeCommand = new RelayCommand(delegate(object param) {
                        MainBA.View.Close();
                    });
                }
                return closeCommand;
            }
        }

        /// <summary>
        /// Built once on first access. The second delegate limits execution to the Applying state,
        /// and CancelEnabled exposes the same check to bindings.
        /// </summary>
        public ICommand CancelCommand {
            get {
                if (cancelCommand == null) {
                    cancelCommand = new RelayCommand(delegate(object param) {
                        // Runs the confirmation and the title update under a lock on this
                        // instance, so concurrent runs of this block cannot interleave.
                        lock (this) {
                            // Canceled becomes true only on a Yes answer, and a No answer sets it
                            // back to false. The completion title is refreshed either way.
                            Canceled = MessageBoxResult.Yes == MessageBox.Show(MainBA.View, GetLocalizationValue("ConfirmCancel"), Constants.PrineFen.Product, MessageBoxButton.YesNo, MessageBoxImage.Hand);
                            InstallationViewModel.UpdateCompleteTitle();
                        }
                    },
                    delegate(object param) {
                        return InstallState == InstallationState.Applying;
                    });
                }
                return cancelCommand;
            }
        }

        /// <summary>
        /// The checks run in priority order. There is no cancel for an IsNSISAipInstalled model, an
        /// upgrade run or a modify run. With a cluster key, cancel is allowed only while an install
        /// runs; otherwise it stays available until the user confirms a cancel. Example: a cluster
        /// key with IsExcuteInstall false and no cancel gives false.
        /// </summary>
        public bool IsEnableCancelBtn {
            get {
                if (MainBA.Model.IsNSISAipInstalled) return false;
                if (IsExcuteUpgrade) return false;
                if (IsExcuteModify) return false;

                if (IsClusterKey) return IsExcuteInstall;
                
                return !Canceled;
            }
        }

        public bool IsExcuteInstall {
            get { return _isExcuteInstall; }
            set {
                if (_isExcuteInstall != value) {
                    _isExcuteInstall = value;
                    OnPropertyChanged("IsExcuteInstall");
                    OnPropertyChanged("IsEnableCancelBtn");
                }
            }
        }

        public bool IsExcuteModify {
            get { return _isExcuteModify; }
            set {
                if (_isExcuteModify != value) {
                    _isExcuteModify = value;
                    OnPropertyChanged("IsExcuteModify");
                    OnPropertyChanged("IsEnableCancelBtn");
                }
            }
        }

        public bool IsExcuteUpgrade {
            get { return _isExcuteUpgrade; }
            set {
                if (_isExcuteUpgrade != value) {
                    _isExcuteUpgrade = value;
                    OnPropertyChanged("IsExcuteUpgrade");
                    OnPropertyChanged("IsEnableCancelBtn");
                }
            }
        }

        public bool IsExcuteUninstall {
            get { return _isExcuteUninstall; }
            set {
                if (_isExcuteUninstall != value) {
                    _isExcuteUninstall = value;
                    OnPropertyChanged("IsExcuteUninstall");
                    OnPropertyChanged("IsEnableCancelBtn");
                }
            }
        }

        /// <summary>
        /// Raised from DetectState and InstallState; InstallState is the value its CanExecute check
        /// reads.
        /// </summary>
        public bool CancelEnabled {
            get {
                return CancelCommand.CanExecute(this);
            }
        }

        /// <summary>
        /// True while the installation has failed. InstallState raises a change for it.
        /// </summary>
        public bool FailedEnabled {
            get {
                return InstallState == InstallationState.Failed;
            }
        }

        public bool Canceled {
            get { return canceled; }
            set {
                if (canceled != value) {
                    canceled = value;
                    OnPropertyChanged("Canceled");
                    OnPropertyChanged("IsEnableCancelBtn");
                }
            }
        }

        /// <summary>
        /// Read by KeyVerifyViewModel.EnableInputKey, which unlocks key input only when detection
        /// is Absent or no key data is stored.
        /// </summary>
        public DetectionState DetectState {
            get { return detectState; }
            set {
                if (detectState != value) {
                    detectState = value;
                    OnPropertyChanged("DetectState");
                    OnPropertyChanged("CancelEnabled");
                }
            }
        }

        /// <summary>
        /// Raises CancelEnabled and FailedEnabled because both are computed from this value.
        /// </summary>
        public InstallationState InstallState {
            get { return installState; }
            set {
                if (installState != value) {
                    installState = value;
                    OnPropertyChanged("InstallState");
                    OnPropertyChanged("CancelEnabled");
                    OnPropertyChanged("FailedEnabled");
                }
            }
        }

        public InstallationState PreApplyState { get; set; }

        /// <summary>
        /// Component choices are locked for a Linux key, a trial key, an upgrade or an
        /// IsNSISAipInstalled install. Key verification sets both IsLinuxKey and IsNotTrialKey, and
        /// both raise this name here.
        /// </summary>
        public bool EnableComponents {
            get {
                return !IsLinuxKey && IsNotTrialKey && !InstallationViewModel.Upgrade && !InstallationViewModel.KeyVerifyViewModel.IsNSISAipInstalled;
            }
        }

        public bool IsLinuxKey {
            get { return isLinuxKey; }
            set {
                if (isLinuxKey != value) {
                    isLinuxKey = value;
                    OnPropertyChanged("IsLinuxKey");
                    OnPropertyChanged("EnableComponents");
                }
            }
        }
        
        /// <summary>
        /// Copied from KeyVerifyViewModel after every verification. Together with InstallAip it
        /// gates IsEnableCreateMsi, the only dependent name this setter raises.
        /// </summary>
        public bool IsKeyValid {
            get { return isKeyValid; }
            set {
                if (isKeyValid != value) {
                    isKeyValid = value;
                    OnPropertyChanged("IsEnableCreateMsi");
                }
            }
        }

        public bool IsEnableCreateMsi {
            get {
                return IsKeyValid && InstallAip;
            }
        }

        /// <summary>
        /// The task tray follows the agent setting. Switching the agent off also clears the mount
        /// and tracking drivers in the model, while switching it on leaves the drivers as they
        /// were. The dependent names are raised even when a driver did not change.
        /// </summary>
        public bool IsAgent {
            get { return MainBA.Model.IsAgent; }
            set {
                if (MainBA.Model.IsAgent != value) {
                    MainBA.Model.IsAgent = value;
                    MainBA.Model.IsTaskTray = value;
                    if (!value) {
                        MainBA.Model.IsMountDriver = false;
                        MainBA.Model.IsTrackingDriver = false;
                    }

                    OnPropertyChanged("IsAgent");
                    OnPropertyChanged("IsMountDriver");
                    OnPropertyChanged("IsTaskTray");
                    OnPropertyChanged("IsTrackingDriver");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        public bool IsNotTrialKey {
            get { return isNotTrialKey; }
            set {
                if (isNotTrialKey != value) {
                    isNotTrialKey = value;
                    OnPropertyChanged("IsNotTrialKey");
                    OnPropertyChanged("EnableComponents");
                }
            }
        }

        public bool IsClusterKey {
            get { return isClusterKey; }
            set {
                if (isClusterKey != value) {
                    isClusterKey = value;
                    OnPropertyChanged("IsClusterKey");
                    OnPropertyChanged("IsEnableCancelBtn");
                }
            }
        }
        
        /// <summary>
        /// Selecting the driver turns the agent on directly in the model and bypasses the IsAgent
        /// setter, so the task tray is not switched on with it.
        /// </summary>
        public bool IsMountDriver {
            get { return MainBA.Model.IsMountDriver; }
            set {
                if (MainBA.Model.IsMountDriver != value) {
                    MainBA.Model.IsMountDriver = value;

                    if (value) MainBA.Model.IsAgent = true;
                    
                    OnPropertyChanged("IsMountDriver");
                    OnPropertyChanged("IsAgent");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        public bool IsTaskTray {
            get { return MainBA.Model.IsTaskTray; }
            set {
                if (MainBA.Model.IsTaskTray != value) {
                    MainBA.Model.IsTaskTray = value;

                    OnPropertyChanged("IsTaskTray");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        /// <summary>
        /// Same dependency as IsMountDriver: true forces the agent on in the model, and false
        /// leaves the agent alone.
        /// </summary>
        public bool IsTrackingDriver {
            get { return MainBA.Model.IsTrackingDriver; }
            set {
                if (MainBA.Model.IsTrackingDriver != value) {
                    MainBA.Model.IsTrackingDriver = value;

                    if (value) MainBA.Model.IsAgent = true;

                    OnPropertyChanged("IsTrackingDriver");
                    OnPropertyChanged("IsAgent");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        public bool IsConsole {
            get { return MainBA.Model.IsConsole; }
            set {
                if (MainBA.Model.IsConsole != value) {
                    MainBA.Model.IsConsole = value;

                    OnPropertyChanged("IsConsole");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        public bool IsImageExplorer {
            get { return MainBA.Model.IsImageExplorer; }
            set {
                if (MainBA.Model.IsImageExplorer != value) {
                    MainBA.Model.IsImageExplorer = value;

                    OnPropertyChanged("IsImageExplorer");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        public string InstallTitle {
            get { return InstallationViewModel.InstallTitle; }
        }

        public bool IsShowInstallHelpIcon {
            get { return !MainBA.Model.IsOEMBuild; }
        }

        /// <summary>
        /// Raises IsEnableCreateMsi, which combines this flag with IsKeyValid. It also raises
        /// RequireInstallSize, whose first branch depends on this flag.
        /// </summary>
        public bool InstallAip {
            get { return MainBA.Model.InstallAip; }
            set {
                if (MainBA.Model.InstallAip != value) {
                    MainBA.Model.InstallAip = value;
                    OnPropertyChanged("InstallAip");
                    OnPropertyChanged("IsEnableCreateMsi");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }

        public bool InstallRemoteConsole {
            get { return MainBA.Model.InstallRemoteConsole; }
            set {
                if (MainBA.Model.InstallRemoteConsole != value) {
                    MainBA.Model.InstallRemoteConsole = value;
                    OnPropertyChanged("InstallRemoteConsole");
                    OnPropertyChanged("RequireInstallSize");
                }
            }
        }
        
        /// <summary>
        /// Raises InstallDirectory because the directory override applies only when this flag is
        /// set.
        /// </summary>
        public bool InstallOthers {
            get { return MainBA.Model.InstallOthers; }
            set {
                if (MainBA.Model.InstallOthers != value) {
                    MainBA.Model.InstallOthers = value;
                    OnPropertyChanged("InstallOthers");
                    OnPropertyChanged("RequireInstallSize");
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        public bool InstallBEBuilder {
            get { return MainBA.Model.InstallBEBuilder; }
            set {
                if (MainBA.Model.InstallBEBuilder != value) {
                    MainBA.Model.InstallBEBuilder = value;
                    OnPropertyChanged("InstallBEBuilder");
                    OnPropertyChanged("RequireInstallSize");
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        public bool InstallAAS {
            get { return MainBA.Model.InstallAAS; }
            set {
                if (MainBA.Model.InstallAAS != value) {
                    MainBA.Model.InstallAAS = value;
                    OnPropertyChanged("InstallAAS");
                    OnPropertyChanged("RequireInstallSize");
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        public bool InstallHyperBoot {
            get { return MainBA.Model.InstallHyperBoot; }
            set {
                if (MainBA.Model.InstallHyperBoot != value) {
                    MainBA.Model.InstallHyperBoot = value;
                    OnPropertyChanged("InstallHyperBoot");
                    OnPropertyChanged("RequireInstallSize");
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        public bool InstallReZoom {
            get { return MainBA.Model.InstallReZoom; }
            set {
                if (MainBA.Model.InstallReZoom != value) {
                    MainBA.Model.InstallReZoom = value;
                    OnPropertyChanged("InstallReZoom");
                    OnPropertyChanged("RequireInstallSize");
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        /// <summary>
        /// Returns the model directory unless InstallOthers is on. In that case the first selected
        /// tool, in the order AAS, ReZoom, BEBuilder, HyperBoot, supplies a fixed directory.
        /// Example: InstallOthers with both ReZoom and HyperBoot selected yields ReZoomInstallDir.
        /// With none of the four selected, the model value is returned.
        /// </summary>
        public string InstallDirectory {
            get {
                string defaultDir = MainBA.Model.InstallDirectory;

                if (InstallOthers) {
                    if (InstallAAS) defaultDir = Constants.PrineFen.AASInstallDir;
                    else if (InstallReZoom) defaultDir = Constants.PrineFen.ReZoomInstallDir;
                    else if (InstallBEBuilder) defaultDir = Constants.PrineFen.BEBuilderInstallDir;
                    else if (InstallHyperBoot) defaultDir = Constants.PrineFen.HyperBootInstallDir;
                }

                return defaultDir;
            }
            // Only the model value is written, and InstallationViewModel validates the new path.
            // The tool directories from the getter are constants and are never stored.
            set {
                if (MainBA.Model.InstallDirectory != value) {
                    MainBA.Model.InstallDirectory = value;
                    InstallationViewModel.ValidDir(value);
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        /// <summary>
        /// Size in MB. An AIP install counts the installer itself plus every selected component.
        /// Otherwise only the first selected item among remote console, BEBuilder, ReZoom, AAS and
        /// HyperBoot counts, and nothing selected gives 0. Example: with InstallAip off and both
        /// BEBuilder and AAS selected, only the BEBuilder size is counted.
        /// </summary>
        public int RequireInstallSpace {
            get {
                int sizeMB = 0;

                if (InstallAip) {
                    sizeMB = Constants.ComponentSize.InstallerSelf;
                    if (IsAgent) sizeMB += Constants.ComponentSize.Agent;
                    if (IsMountDriver) sizeMB += Constants.ComponentSize.MountDriver;
                    if (IsTrackingDriver) sizeMB += Constants.ComponentSize.TrackingDriver;
                    if (IsConsole) sizeMB += Constants.ComponentSize.Console;
                    if (IsImageExplorer) sizeMB += Constants.ComponentSize.ImageExplorer;
                } else if (InstallRemoteConsole) {
                    sizeMB += Constants.ComponentSize.Console;
                } else if (InstallBEBuilder) {
                    sizeMB += Constants.ComponentSize.BEBuilder;
                } else if (InstallReZoom) {
                    sizeMB += Constants.ComponentSize.ReZoom;
                } else if (InstallAAS) {
                    sizeMB += Constants.ComponentSize.AAS;
                } else if (InstallHyperBoot) {
                    sizeMB += Constants.ComponentSize.HyperBoot;
                }

                return sizeMB;
            }
        }

        /// <summary>
        /// Values of 1024 MB and up are shown in GB, rounded to one decimal place and formatted
        /// with the current culture. For example, 1536 MB becomes "1.5GB" in a culture that uses a
        /// dot separator, while 1000 MB stays "1000MB". The text is then placed into the localized
        /// SetupRequiredText template.
        /// </summary>
        public string RequireInstallSize {
            get {
                int sizeMB = RequireInstallSpace;

                string strSize;
                if (sizeMB >= 1024) {
                    strSize = Math.Round((decimal)sizeMB / 1024, 1) + "GB";
                } else {
                    strSize = sizeMB + "MB";
                }

                return string.Format(GetLocalizationValue("SetupRequiredText"), strSize);
            }
        }
        
        /// <summary>
        /// Looks the key up in the resource dictionary returned by Localization and converts the
        /// entry to text. The cancel prompt and the size text both use it.
        /// </summary>
        public string GetLocalizationValue(string key) {
            return Localization.GetResourceDict()[key].ToString();
        }
    }
}
