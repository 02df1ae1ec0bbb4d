/*
 * Engine events come in through the five handlers subscribed in the constructor. DetectBegin and
 * DetectPackageComplete record progress and whether the main package is present. DetectComplete
 * then works out Upgrade or a newer installed version, sets Waiting or Failed, and either plans a
 * layout or, for an unattended run, queues RunUnattended; otherwise the window's commands call
 * MainBA.Plan. A successful PlanComplete starts Apply, while a failed plan and every ApplyComplete
 * end in Complete, which stores the result, refreshes the title and logs it. State is shared with
 * MainViewModel and MainBA.Model, and ValidDir leaves behind the folder verdict and message that
 * InstallCommand uses later.
 */
using BundleGUI.Activation;
using BundleGUI.Enums;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace BundleGUI.ViewModels
{
    /// <summary>
    /// Drives the Burn engine from detection through planning to the end of the apply. A full
    /// window waits for the user's command; a silent, passive or /AutoUpdate run goes on by itself
    /// once detection is complete. The engine raises its events on its own thread, so whatever
    /// touches a window goes through MainBA.Dispatcher.
    /// </summary>
    public class InstallationViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// E_INVALIDARG: the result of an unattended run whose product key is not valid.
        /// </summary>
        private const int InvalidKeyResult = unchecked((int)0x80070057);

        /// <summary>
        /// Shared view model holding the install and detection states, the folder and the switch
        /// flags that this class reads and writes.
        /// </summary>
        private MainViewModel main;

        /// <summary>
        /// Backing value of Upgrade; it stays false until DetectComplete compares versions.
        /// </summary>
        private bool upgrade = false;

        /// <summary>
        /// Verdict of the latest ValidDir call; it is false until ValidDir runs, so InstallCommand
        /// does not plan before a folder has been checked.
        /// </summary>
        private bool isDirValid = false;

        /// <summary>
        /// Message from the latest ValidDir call, empty when the folder passed; InstallCommand
        /// shows it in an error box.
        /// </summary>
        private string dirMessage = string.Empty;

        /// <summary>
        /// Each command is built on the first read of its property, and the same instance is
        /// returned after that.
        /// </summary>
        private ICommand installCommand;
        private ICommand uninstallCommand;
        private ICommand licenseCommand;
        private ICommand privacyCommand;

        public InstallationViewModel(MainViewModel main)
        {
            this.main = main;
            // The key page works on the same main view model, and its title changes are forwarded
            // by ForwardPropertyChanged.
            this.KeyVerifyViewModel = new KeyVerifyViewModel(main);

            // Only a null folder gets the default, so a folder already set on the model is kept.
            if (MainBA.Model.InstallDirectory == null)
            {
                MainBA.Model.InstallDirectory = Path.Combine(Constants.PrineFen.BothInstallDir, Constants.PrineFen.Product);
            }

            // Both sources raise changes of properties that this class shows again under the same
            // names.
            this.main.PropertyChanged += this.ForwardPropertyChanged;
            this.KeyVerifyViewModel.PropertyChanged += this.ForwardPropertyChanged;

            // Handlers see only events raised after they subscribe, so this object must exist
            // before detection begins for DetectBegin to set Detecting.
            MainBA.Model.Bootstrapper.DetectBegin += this.DetectBegin;
            MainBA.Model.Bootstrapper.DetectPackageComplete += this.DetectPackageComplete;
            MainBA.Model.Bootstrapper.DetectComplete += this.DetectComplete;
            MainBA.Model.Bootstrapper.PlanComplete += this.PlanComplete;
            MainBA.Model.Bootstrapper.ApplyComplete += this.ApplyComplete;
        }

        public KeyVerifyViewModel KeyVerifyViewModel { get; private set; }

        /// <summary>
        /// An older version of the product is installed. Set once detection is complete.
        /// </summary>
        public bool Upgrade
        {
            get { return this.upgrade; }
            // The change is raised only when the value differs, so setting the same value twice
            // raises nothing.
            private set
            {
                if (this.upgrade != value)
                {
                    this.upgrade = value;
                    this.OnPropertyChanged("Upgrade");
                }
            }
        }

        public bool IsInstall
        {
            // Any planned action other than Uninstall, such as Layout, counts as an install here.
            get { return MainBA.Model.PlannedAction != LaunchAction.Uninstall; }
        }

        public bool IsModifyMode
        {
            // The main package must be detected as Present; once DetectComplete sets Newer, both
            // this and IsUninstallMode are false.
            get { return this.main.DetectState == DetectionState.Present && !this.IsUninstallRequested; }
        }

        public bool IsUninstallMode
        {
            get { return this.main.DetectState == DetectionState.Present && this.IsUninstallRequested; }
        }

        /// <summary>
        /// The bundle recorded the uninstall command of an older MSI-installed version, which has
        /// to be removed first.
        /// </summary>
        public bool IsOldMsiInstalled
        {
            // Null and empty both mean that no older MSI version was recorded.
            get { return !string.IsNullOrEmpty(MainBA.Model.UninstallString); }
        }

        /// <summary>
        /// Read and written through MainViewModel.InstallDirectory, which validates the folder.
        /// </summary>
        public string InstallDirectory
        {
            get { return this.main.InstallDirectory; }
            set { this.main.InstallDirectory = value; }
        }

        public bool KeepSettings
        {
            // The value is kept on the model; ReadCommandLine sets the model directly, which
            // raises no change from this class.
            get { return MainBA.Model.KeepSettings; }
            set
            {
                if (MainBA.Model.KeepSettings != value)
                {
                    MainBA.Model.KeepSettings = value;
                    this.OnPropertyChanged("KeepSettings");
                }
            }
        }

        /// <summary>
        /// The key page's title until the run has ended or a cancel was confirmed, then the outcome
        /// of the run.
        /// </summary>
        public string InstallTitle
        {
            get
            {
                string outcome;
                // Cancel is tested first, so a cancelled run that also failed is titled Cancelled.
                if (this.main.Canceled)
                {
                    outcome = "Cancelled";
                }
                else if (this.main.InstallState == InstallationState.Applied)
                {
                    outcome = "Completed";
                }
                else if (this.main.InstallState == InstallationState.Failed)
                {
                    outcome = "Failed";
                }
                else
                {
                    return this.KeyVerifyViewModel.InstallTitle;
                }
                // The lookup key joins the action and the outcome; for example, an applied
                // uninstall looks up "UninstallCompleted".
                return this.main.GetLocalizationValue((this.IsInstall ? "Install" : "Uninstall") + outcome);
            }
        }

        public void UpdateCompleteTitle()
        {
            // The getter derives its value from the run's state, so callers raise this change
            // after that state moves.
            this.OnPropertyChanged("InstallTitle");
        }

        /// <summary>
        /// Install, upgrade and modify are all planned as Install.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (this.installCommand == null)
                {
                    this.installCommand = new RelayCommand(delegate (object param)
                    {
                        // This uses the verdict of the latest ValidDir rather than a fresh check,
                        // so the folder must have been validated after its last change.
                        if (!this.isDirValid)
                        {
                            MessageBox.Show(MainBA.View, this.dirMessage, Constants.PrineFen.Product, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        MainBA.Plan(LaunchAction.Install);
                    });
                }
                return this.installCommand;
            }
        }

        public ICommand UninstallCommand
        {
            get
            {
                if (this.uninstallCommand == null)
                {
                    this.uninstallCommand = new RelayCommand(delegate (object param)
                    {
                        MainBA.Plan(LaunchAction.Uninstall);
                    });
                }
                return this.uninstallCommand;
            }
        }

        public ICommand LicenseCommand
        {
            get
            {
                if (this.licenseCommand == null)
                {
                    this.licenseCommand = new RelayCommand(delegate (object param)
                    {
                        MainBA.LaunchUrl(Constants.PrineFen.LicenseUrl);
                    });
                }
                return this.licenseCommand;
            }
        }

        public ICommand PrivacyCommand
        {
            get
            {
                if (this.privacyCommand == null)
                {
                    this.privacyCommand = new RelayCommand(delegate (object param)
                    {
                        MainBA.LaunchUrl(Constants.PrineFen.PrivacyUrl);
                    });
                }
                return this.privacyCommand;
            }
        }

        /// <summary>
        /// A folder is valid when it is a full path ("C:\...") without invalid characters, on a
        /// drive that exists and has the space the selection needs, and never less than
        /// PrineFen.RequiredSpace (both in MB). The outcome and its message are kept for
        /// InstallCommand.
        /// </summary>
        public bool ValidDir(string dir)
        {
            // Path separators are allowed so that subfolders pass. The colon stays invalid, which
            // is why the check below skips the first two characters: "D:\Apps\Tool" passes and
            // "D:\Apps:Tool" fails.
            char[] invalidChars = Path.GetInvalidFileNameChars().Where(c => c != '\\' && c != '/').ToArray();
            // The larger value wins: a selection needing 300 MB with a minimum of 500 MB requires
            // 500.
            int requiredMB = Math.Max(this.main.RequireInstallSpace, Constants.PrineFen.RequiredSpace);

            // The pattern requires a drive letter, a colon and a backslash at the start, so
            // relative paths, "C:Tools" and UNC paths such as "\\server\share" are refused.
            if (dir == null || !Regex.IsMatch(dir, @"^[A-Za-z]:\\") || dir.Substring(2).IndexOfAny(invalidChars) >= 0)
            {
                this.dirMessage = this.main.GetLocalizationValue("InvalidInstallDir");
            }
            else
            {
                // The drive is built from the letter alone; IsReady is false for a drive that is
                // not there or has no media.
                DriveInfo drive = new DriveInfo(dir.Substring(0, 1));
                if (!drive.IsReady)
                {
                    this.dirMessage = this.main.GetLocalizationValue("DriveNotFound");
                }
                else if (drive.AvailableFreeSpace / (1024 * 1024) < requiredMB)
                {
                    // The required MB fills the localized text's first placeholder.
                    this.dirMessage = string.Format(this.main.GetLocalizationValue("NotEnoughSpace"), requiredMB);
                }
                else
                {
                    this.dirMessage = string.Empty;
                }
            }

            // Every branch sets the message, so an empty message is the only way the folder counts
            // as valid.
            this.isDirValid = this.dirMessage.Length == 0;
            return this.isDirValid;
        }

        private bool IsAutoUpdate
        {
            get { return MainBA.CommandLineString().Contains(CommandArg.AutoUpdate); }
        }

        private bool IsUninstallRequested
        {
            get
            {
                // Either the engine's own uninstall action or the Uninstall switch counts, and the
                // switch is matched as a whole argument ignoring case.
                return MainBA.Model.Command.Action == LaunchAction.Uninstall
                    || MainBA.Model.Command.GetCommandLineArgs().Contains(CommandArg.Uninstall, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Passes on the changes of the main view model's folder and of the key page's title,
        /// which this class shows.
        /// </summary>
        private void ForwardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other changes from main and from the key page are not passed on.
            if ("InstallDirectory" == e.PropertyName || "InstallTitle" == e.PropertyName)
            {
                this.OnPropertyChanged(e.PropertyName);
            }
        }

        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // UpdateViewModel turns this state into Checking.
            this.main.InstallState = InstallationState.Detecting;
        }

        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // Only the main package sets DetectState, and for it every state other than Present
            // counts as Absent.
            if (e.PackageId == Constants.PrineFen.MainPackageId)
            {
                this.main.DetectState = e.State == PackageState.Present ? DetectionState.Present : DetectionState.Absent;
            }
        }

        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            string existedVersion = MainBA.Model.ProductExistedVersion;
            bool installed = existedVersion != "0.0.0.0";

            this.KeyVerifyViewModel.IsCleanInstall = !installed;
            this.KeyVerifyViewModel.IsNSISAipInstalled = MainBA.Model.IsNSISAipInstalled;
            int installedToBundle = installed ? new Version(existedVersion).CompareTo(MainBA.Model.Version) : 0;
            this.Upgrade = installedToBundle < 0;
            if (installedToBundle > 0)
            {
                this.main.DetectState = DetectionState.Newer;
            }
            // Upgrade is set first because UpdateViewModel reads it when InstallState turns
            // Waiting, to choose between Available and Current.
            this.main.InstallState = Hresult.Succeeded(e.Status) ? InstallationState.Waiting : InstallationState.Failed;

            // A layout is planned here without waiting for the user, whatever the UI mode.
            if (MainBA.Model.Command.Action == LaunchAction.Layout)
            {
                MainBA.PlanLayout();
            }
            else if (MainBA.IsSilentMode() || this.IsAutoUpdate)
            {
                // The status is stored now so that a failed detection ends the run with its own
                // status when RunUnattended closes the window.
                MainBA.Model.Result = e.Status;
                // RunUnattended is queued rather than called, so it runs on the window's thread
                // after this handler has returned to the engine.
                MainBA.Dispatcher.BeginInvoke(new Action(this.RunUnattended));
            }
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (Hresult.Succeeded(e.Status))
            {
                this.main.InstallState = InstallationState.Applying;
                // The engine takes this handle as the parent window for whatever it shows during
                // the apply.
                MainBA.Model.Engine.Apply(this.main.ViewWindowHandle);
            }
            else
            {
                // A failed plan skips Apply and ends the run with the plan's status.
                this.Complete(e.Status);
            }
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.Complete(e.Status);
        }

        private void Complete(int status)
        {
            MainBA.Model.Result = status;
            this.main.InstallState = Hresult.Succeeded(status) ? InstallationState.Applied : InstallationState.Failed;
            // The title is refreshed before it is logged, so the message carries the outcome; a
            // failed install with status 0x80070057 logs its InstallFailed text followed by
            // "(0x80070057)".
            this.UpdateCompleteTitle();
            // The x8 format pads to eight hex digits, so a status of 0 prints as "(0x00000000)".
            MainBA.OutputMessage(string.Format("{0} (0x{1:x8})", this.InstallTitle, status));

            // A full window stays open for Finish; the others close, so MainBA.Run reaches
            // Engine.Quit with the result.
            if (MainBA.IsSilentMode() || this.IsAutoUpdate)
            {
                MainBA.Dispatcher.BeginInvoke(new Action(() => MainBA.View.Close()));
            }
        }

        /// <summary>
        /// A run with no one to click: ends at once after a failed detection or an /AutoUpdate
        /// with nothing to update; else reads its switches, then plans an uninstall, or an install
        /// once the product key is checked as the window checks it.
        /// </summary>
        private void RunUnattended()
        {
            // An /AutoUpdate run goes on only when the update state is Available. Current, Failed
            // or any other state closes the window at once, keeping the result that DetectComplete
            // stored.
            if (this.main.InstallState == InstallationState.Failed
                || (this.IsAutoUpdate && this.main.UpdateViewModel.State != UpdateState.Available))
            {
                MainBA.View.Close();
                return;
            }

            // Switches are read before the uninstall check, so flags such as RemoveLog or
            // KeepSettings also reach an uninstall.
            string productKey = this.ReadCommandLine();
            if (this.IsUninstallRequested)
            {
                MainBA.Plan(LaunchAction.Uninstall);
                return;
            }

            KeyVerifyViewModel keyVM = this.KeyVerifyViewModel;
            // Without a key on the command line, the key page checks the data already stored on
            // the model.
            if (productKey == null)
            {
                keyVM.ReadD1EncodedData(MainBA.Model.D1EncodedData);
            }
            else
            {
                keyVM.Key = productKey;
            }

            // A key given on the command line must also come back unchanged from the page's Key,
            // so a key that the page alters on assignment fails as well.
            if (!keyVM.IsKeyValid || (productKey != null && keyVM.Key != productKey))
            {
                MainBA.OutputMessage(this.main.GetLocalizationValue("KeyNotValid"));
                // E_INVALIDARG becomes the run's result, and closing the window ends the run.
                MainBA.Model.Result = InvalidKeyResult;
                MainBA.View.Close();
                return;
            }

            // The checked key data is copied onto the model before planning, so the model holds
            // what passed when the install is planned.
            MainBA.Model.D1EncodedData = keyVM.D1EncodedData;
            MainBA.Model.S1EncodedData = keyVM.S1EncodedData;
            MainBA.Model.KeyLangEncodedData = keyVM.KeyLangEncodedData;
            MainBA.Model.ProductKey = keyVM.Key;
            ActivationHelper.FreeDll();
            MainBA.Plan(LaunchAction.Install);
        }

        /// <summary>
        /// Takes the switches that this version acts on; returns the /ProductKey= value, or null
        /// when none was given.
        /// </summary>
        private string ReadCommandLine()
        {
            string productKey = null;
            // Later arguments overwrite earlier ones, so with two folder arguments the last one
            // wins. Value switches are matched as prefixes and flags as whole arguments; unknown
            // arguments are ignored.
            foreach (string arg in MainBA.Model.Command.GetCommandLineArgs())
            {
                if (arg.StartsWith(CommandArg.InstallFolder, StringComparison.OrdinalIgnoreCase))
                {
                    // The folder is set through main, in the same way as one typed in the window.
                    this.main.InstallDirectory = arg.Substring(CommandArg.InstallFolder.Length);
                }
                else if (arg.StartsWith(CommandArg.OutputFile, StringComparison.OrdinalIgnoreCase))
                {
                    MainBA.OutputFile = arg.Substring(CommandArg.OutputFile.Length);
                }
                else if (arg.StartsWith(CommandArg.ProductKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Everything after the prefix is the key: "/ProductKey=ABC" gives "ABC", and
                    // an empty value gives an empty string rather than null.
                    productKey = arg.Substring(CommandArg.ProductKey.Length);
                }
                else if (IsSwitch(arg, CommandArg.Agent)) this.main.IsAgent = true;
                else if (IsSwitch(arg, CommandArg.Mount)) this.main.IsMountDriver = true;
                else if (IsSwitch(arg, CommandArg.TaskTray)) this.main.IsTaskTray = true;
                else if (IsSwitch(arg, CommandArg.Tracking)) this.main.IsTrackingDriver = true;
                else if (IsSwitch(arg, CommandArg.Console)) this.main.IsConsole = true;
                else if (IsSwitch(arg, CommandArg.ImageExplorer)) this.main.IsImageExplorer = true;
                else if (IsSwitch(arg, CommandArg.RemoveLog)) MainBA.Model.IsRemoveLog = true;
                else if (IsSwitch(arg, CommandArg.RemoveHistory)) MainBA.Model.IsRemoveHistory = true;
                else if (IsSwitch(arg, CommandArg.RemoveSchedules)) MainBA.Model.IsRemoveSchedules = true;
                else if (IsSwitch(arg, CommandArg.KeepSettings)) MainBA.Model.KeepSettings = true;
            }
            return productKey;
        }

        private static bool IsSwitch(string arg, string name)
        {
            // The whole argument must equal the switch, ignoring case.
            return string.Equals(arg, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
