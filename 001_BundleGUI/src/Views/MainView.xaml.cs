/*
 * Runs the installer's main window. It wires up two columns of five product-key boxes, cleans up
 * typed and pasted keys, and turns the install and uninstall/modify button clicks into view-model
 * commands, writes to the shared MainBA Model, or background extraction tasks. Before an install
 * or modify command runs, key data is copied from KeyVerifyViewModel into Model, and
 * ActivationHelper.FreeDll is called around these actions and again on close. On load the window
 * checks admin rights against the FIPS policy and may clear that policy; on close it restores the
 * policy and deletes temporary folders. Extraction tasks run on worker threads and report back
 * through Dispatcher.BeginInvoke.
 */
using BundleGUI.Activation;
using BundleGUI.ViewModels;
using BundleGUI.helpers;
using BundleGUI.tasks;
using BundleGUI.Constants;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Forms = System.Windows.Forms;

using System.Threading;
using Path = System.IO.Path;
using System.IO;
using static BundleGUI.MainBA;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Interop;

namespace BundleGUI.Views
{
    public partial class MainView : System.Windows.Window
    {
        /// <summary>
        /// Set by setSubKey after a pasted key has been spread over five boxes, so the key-up that
        /// follows the paste skips the O/I rewrite and the focus jump. Both columns share this
        /// flag. SubKey_TextChanged clears it as soon as any key box holds text whose length is not
        /// 6.
        /// </summary>
        private Boolean isPasting = false;
        private Boolean isFipsAlgorithmPolicyEnabled = false;

        /// <summary>
        /// The same view model is also set as DataContext. Every handler reaches installation
        /// state, key verification and commands through it.
        /// </summary>
        private MainViewModel _mainViewModel;
        public MainView(MainViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            _mainViewModel = viewModel;
            // The engine's splash screen closes only when this window raises Loaded.
            this.Loaded += (sender, e) =>
            {
                MainBA.Model.Engine.CloseSplashScreen();
            };
            // Closing the window shuts down this window's dispatcher, which ends the message loop
            // of the UI thread that runs it.
            this.Closed += (sender, e) =>
            {
                this.Dispatcher.InvokeShutdown();
            };

            // Both columns get their handlers in the constructor, before the user can type. Each
            // column has its own KeyUp and paste handlers so the correct set of five boxes is
            // used, while TextChanged is shared.
            this.bindSubKeyEvent();
            this.bindSubKey2Event();

            // EnsureHandle creates the Win32 handle before the window is shown, so the view model
            // has a valid handle from construction on.
            _mainViewModel.ViewWindowHandle = new WindowInteropHelper(this).EnsureHandle();
        }

        #region binding handler
        /// <summary>
        /// right column element bind
        /// </summary>
        private void bindSubKeyEvent()
        {
            this.txtSubKey1.KeyUp += new KeyEventHandler(this.SubKey_KeyUp);
            this.txtSubKey2.KeyUp += new KeyEventHandler(this.SubKey_KeyUp);
            this.txtSubKey3.KeyUp += new KeyEventHandler(this.SubKey_KeyUp);
            this.txtSubKey4.KeyUp += new KeyEventHandler(this.SubKey_KeyUp);
            this.txtSubKey5.KeyUp += new KeyEventHandler(this.SubKey_KeyUp);
            this.txtSubKey1.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey2.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey3.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey4.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey5.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            // AddPastingHandler runs before pasted text is inserted, which lets
            // SubKey_PastingEvent spread a whole key across all five boxes instead of one.
            DataObject.AddPastingHandler(this.txtSubKey1, new DataObjectPastingEventHandler(this.SubKey_PastingEvent));
            DataObject.AddPastingHandler(this.txtSubKey2, new DataObjectPastingEventHandler(this.SubKey_PastingEvent));
            DataObject.AddPastingHandler(this.txtSubKey3, new DataObjectPastingEventHandler(this.SubKey_PastingEvent));
            DataObject.AddPastingHandler(this.txtSubKey4, new DataObjectPastingEventHandler(this.SubKey_PastingEvent));
            DataObject.AddPastingHandler(this.txtSubKey5, new DataObjectPastingEventHandler(this.SubKey_PastingEvent));
        }

        /// <summary>
        /// left column element bind
        /// </summary>
        private void bindSubKey2Event() 
        {
            // The left column gets its own KeyUp and paste handlers but shares SubKey_TextChanged,
            // so edits in either column act on the same isPasting flag.
            this.txtSubKey21.KeyUp += new KeyEventHandler(this.SubKey_KeyUp2);
            this.txtSubKey22.KeyUp += new KeyEventHandler(this.SubKey_KeyUp2);
            this.txtSubKey23.KeyUp += new KeyEventHandler(this.SubKey_KeyUp2);
            this.txtSubKey24.KeyUp += new KeyEventHandler(this.SubKey_KeyUp2);
            this.txtSubKey25.KeyUp += new KeyEventHandler(this.SubKey_KeyUp2);
            this.txtSubKey21.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey22.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey23.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey24.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            this.txtSubKey25.TextChanged += new TextChangedEventHandler(this.SubKey_TextChanged);
            DataObject.AddPastingHandler(this.txtSubKey21, new DataObjectPastingEventHandler(this.SubKey_PastingEvent2));
            DataObject.AddPastingHandler(this.txtSubKey22, new DataObjectPastingEventHandler(this.SubKey_PastingEvent2));
            DataObject.AddPastingHandler(this.txtSubKey23, new DataObjectPastingEventHandler(this.SubKey_PastingEvent2));
            DataObject.AddPastingHandler(this.txtSubKey24, new DataObjectPastingEventHandler(this.SubKey_PastingEvent2));
            DataObject.AddPastingHandler(this.txtSubKey25, new DataObjectPastingEventHandler(this.SubKey_PastingEvent2));
        }
        #endregion

        #region right column event handler
        /// <summary>
        /// KeyUp event handler for right column
        /// </summary>
        private void SubKey_KeyUp(Object sender, KeyEventArgs e)
        {
            // The array order sets the focus order used by SubKey_KeyUp_Handler: index 0 holds the
            // first group of the key.
            TextBox[] txtBoxes = new TextBox[]{
                this.txtSubKey1,
                this.txtSubKey2,
                this.txtSubKey3,
                this.txtSubKey4,
                this.txtSubKey5
            };
            SubKey_KeyUp_Handler(txtBoxes, sender, e);
        }

        /// <summary>
        /// KeyUp event handler for left column
        /// </summary>
        private void SubKey_KeyUp2(Object sender, KeyEventArgs e)
        {
            TextBox[] txtBoxes = new TextBox[]{
                this.txtSubKey21,
                this.txtSubKey22,
                this.txtSubKey23,
                this.txtSubKey24,
                this.txtSubKey25
            };
            SubKey_KeyUp_Handler(txtBoxes, sender, e);
        }

        /// <summary>
        /// class method that handle KeyUp event
        /// </summary>
        /// <param name="txtBoxes">The key text boxes</param>
        /// <param name="sender">The event sender</param>
        /// <param name="e">KeyEventArgs</param>
        private void SubKey_KeyUp_Handler(TextBox[] txtBoxes, Object sender, KeyEventArgs e)
        {
            // Right after a paste the boxes are already filled, so the rewrite and focus jump are
            // skipped until SubKey_TextChanged clears the flag.
            if (this.isPasting) {
                return;
            }

            // sender is one of the key boxes this handler was attached to. The last character of
            // its name chooses the next box below.
            var _textBox = sender as TextBox;
            string _textBoxName = _textBox.Name;

            if (e.Key == Key.O || e.Key == Key.I)
            {
                _textBox.Text = (_textBox.Text.ToUpper()).Replace('O', '0').Replace('I', '1');
                // Assigning Text moves the caret, so it is put back at the end with an empty
                // selection.
                _textBox.Select(_textBox.Text.Length, 0);
            }

            // A full box hands focus on. The box name's last digit is the index of the next box,
            // so txtSubKey2 or txtSubKey22 reaching MaxLength focuses txtBoxes[2], the third box,
            // and selects its text so that typing overwrites it.
            if (_textBox.Text.Length == _textBox.MaxLength)
            {
                if (_textBoxName.EndsWith("1"))
                {
                    txtBoxes[1].Focus();
                    txtBoxes[1].SelectAll();
                }
                else if (_textBoxName.EndsWith("2"))
                {
                    txtBoxes[2].Focus();
                    txtBoxes[2].SelectAll();
                }
                else if (_textBoxName.EndsWith("3"))
                {
                    txtBoxes[3].Focus();
                    txtBoxes[3].SelectAll();
                }
                else if (_textBoxName.EndsWith("4"))
                {
                    txtBoxes[4].Focus();
                    txtBoxes[4].SelectAll();
                } 
                else if (_textBoxName.EndsWith("5"))
                {
                    txtBoxes[3].Focus();
                }
            }
        }

        /// <summary>
        /// TextChanged event handler for TextBox
        /// </summary>
        private void SubKey_TextChanged(Object sender, TextChangedEventArgs e)
        {
            // Example: after a paste every box holds 6 characters and the flag stays set. Deleting
            // one character leaves 5, which clears it, and later key-ups auto-correct and advance
            // again. This runs for boxes in both columns.
            var _textBox = sender as TextBox;
            // Reset the isPasting flag after paste action
            if (_textBox.Text.Length != 6)
            {
                this.isPasting = false;
            }
        }

        /// <summary>
        /// PastingEvent event handler for right column
        /// </summary>
        private void SubKey_PastingEvent(Object sender, DataObjectPastingEventArgs e)
        {
            // Same five-box order as in SubKey_KeyUp, so setSubKey fills the groups left to right.
            TextBox[] txtBoxes = new TextBox[]{
                this.txtSubKey1,
                this.txtSubKey2,
                this.txtSubKey3,
                this.txtSubKey4,
                this.txtSubKey5
            };
            SubKey_PastingEvent_Handler(txtBoxes, sender, e);
        }

        /// <summary>
        /// PastingEvent event handler for left column
        /// </summary>
        private void SubKey_PastingEvent2(Object sender, DataObjectPastingEventArgs e)
        {
            TextBox[] txtBoxes = new TextBox[]{
                this.txtSubKey21,
                this.txtSubKey22,
                this.txtSubKey23,
                this.txtSubKey24,
                this.txtSubKey25
            };
            SubKey_PastingEvent_Handler(txtBoxes, sender, e);
        }

        /// <summary>
        /// class method that handle PastingEvent event
        /// </summary>
        /// <param name="txtBoxes">The key text boxes</param>
        /// <param name="sender">The event sender</param>
        /// <param name="e">DataObjectPastingEventArgs</param>
        private void SubKey_PastingEvent_Handler(TextBox[] txtBoxes, Object sender, DataObjectPastingEventArgs e)
        {
            // Check for text in the event data.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                // Each pattern accepts exactly five groups of six upper-case letters or digits.
                // The first separates them with single hyphens, the second with single spaces.
                // Mixed separators, other group sizes or extra characters match neither.
                string pattern1 = @"^[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}$";
                string pattern2 = @"^[A-Z0-9]{6} [A-Z0-9]{6} [A-Z0-9]{6} [A-Z0-9]{6} [A-Z0-9]{6}$";

                string dataStr = ((string)e.DataObject.GetData(typeof(string))).Trim().ToUpper().Replace('O', '0').Replace('I', '1');
                if (Regex.IsMatch(dataStr, pattern1))
                {
                    setSubKey(txtBoxes, dataStr, '-');
                }
                else if (Regex.IsMatch(dataStr, pattern2))
                {
                    setSubKey(txtBoxes, dataStr, ' ');
                }
            }
            else
            {
                // Data with no text form is refused entirely, so nothing is inserted into the box.
                e.CancelCommand();
            }
            // After any paste attempt, text or not, focus is requested for the window itself.
            this.Focus();
        }

        /// <summary>
        /// paste key to every TextBox
        /// </summary>
        /// <param name="txtBoxes"></param>
        /// <param name="key"></param>
        /// <param name="splitChar"></param>
        private void setSubKey(TextBox[] txtBoxes, string key, char splitChar)
        {
            // The key has already matched one of the patterns, so Split gives exactly five parts
            // and i never runs past the fifth box.
            string[] keyStrs = key.Split(splitChar);
            for (int i = 0; i < keyStrs.Length; i++)
            {
                txtBoxes[i].Text = keyStrs[i];
                txtBoxes[i].Focus();
            }
            // Focus ends on the first box. isPasting is set only after the Text assignments, so
            // the TextChanged calls they raised (each seeing six characters) could not have
            // cleared it anyway.
            txtBoxes[0].Focus();
            this.isPasting = true;
        }
        #endregion
        #region UI element event handler
        /// <summary>
        /// minimize window
        /// </summary>
        private void MinBt_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        /// <summary>
        /// close window
        /// </summary>
        private void CloseBt_Click(object sender, RoutedEventArgs e)
        {
            // There are three outcomes. If cancel is enabled and this is not an upgrade,
            // CancelCommand runs with the window as parameter. If cancel is enabled during an
            // upgrade, nothing happens and the window stays open. If cancel is disabled, the
            // window closes.
            if (this._mainViewModel.CancelEnabled)
            {
                if (!this._mainViewModel.InstallationViewModel.Upgrade)
                {
                    this._mainViewModel.CancelCommand.Execute(this);
                }
            }
            else
            { 
                this.Close();
            }                      
        }

        /// <summary>
        /// bind move window event
        /// </summary>
        private void HeadGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the custom header act as a title bar. DragMove needs the left button to be
            // down, which this event guarantees.
            this.DragMove();
        }

        /// <summary>
        /// select folder button click event handler
        /// </summary>
        private void SelectFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog opens at the install directory currently set in the view model.
            Forms::FolderBrowserDialog _dialog = new Forms::FolderBrowserDialog()
            {
                SelectedPath = this._mainViewModel.InstallationViewModel.InstallDirectory
            };

            if (_dialog.ShowDialog() == Forms::DialogResult.OK)
            {
                // set path to inputbox and validate
                String _installFolderPath = Path.Combine(_dialog.SelectedPath, PrineFen.Manufactor, PrineFen.Product);
                // The chosen folder gets PrineFen.Manufactor and PrineFen.Product appended as two
                // nested subfolders; for example, picking D:\Apps yields
                // D:\Apps\<Manufactor>\<Product>. The combined path is then stored and checked by
                // ValidDir.
                this._mainViewModel.InstallationViewModel.InstallDirectory = _installFolderPath;
                this._mainViewModel.InstallationViewModel.ValidDir(_installFolderPath);
            }
        }


        /// <summary>
        /// install button click event handler
        /// </summary>
        private void OnInstall_Click(object sender, RoutedEventArgs e)
        {
            // The branches are tested in order and only the first checked one runs. The create-MSI
            // check box wins over every radio button, so while it is ticked the chosen install
            // type is ignored.
            if (this.chkCreateMsi.IsChecked == true) {
                this.ExtractMsiInstaller();
            }
            else if (this.rdbInstall.IsChecked == true) {
                // If an older MSI-based install is present, the regular install is blocked with a
                // localized error and nothing else runs.
                if (this._mainViewModel.InstallationViewModel.IsOldMsiInstalled)
                {
                    MessageBox.Show(
                        this._mainViewModel.GetLocalizationValue("AipMsiInstalled"),
                        PrineFen.Product,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                    return;
                }
                else
                {
                    KeyVerifyViewModel _cKeyVM = _mainViewModel.InstallationViewModel.KeyVerifyViewModel;
                    // Nothing happens when the key has not been verified as valid, and no message
                    // is shown in that case.
                    if (_cKeyVM.IsKeyValid)
                    {
                        // Save install mode
                        Model.D1EncodedData = _cKeyVM.D1EncodedData;
                        // The verified key and its encoded parts are copied into the shared Model
                        // before InstallCommand is executed further down.
                        Model.S1EncodedData = _cKeyVM.S1EncodedData;
                        Model.KeyLangEncodedData = _cKeyVM.KeyLangEncodedData;
                        Model.ProductKey = _cKeyVM.Key;

                        // Exactly one of IsExcuteInstall and IsExcuteUpgrade is set, chosen by
                        // whether the key reports a clean install.
                        _mainViewModel.IsExcuteInstall = _cKeyVM.IsCleanInstall;
                        _mainViewModel.IsExcuteUpgrade = !_cKeyVM.IsCleanInstall;
                        // The activation library is released before any install or cluster check
                        // starts.
                        ActivationHelper.FreeDll();

                        // An upgrade with a cluster key requires AipControl.exe in the current
                        // install directory to exit with 0 for "checktask". Any other exit code
                        // shows ClusterEditionUpgrade and the install does not start. Because &&
                        // short-circuits, the command runs only when both earlier conditions hold.
                        if (_mainViewModel.IsClusterKey && _cKeyVM.IsUpgradeInstall && CmdHelper.RunCmdGetExitCode(string.Format("\"{0}\" checktask", Path.Combine(Model.InstallDirectory, "AipControl.exe"))) != 0)
                        {
                            MessageBox.Show(
                                _mainViewModel.GetLocalizationValue("ClusterEditionUpgrade")
                            );
                        }
                        else
                        {
                            // For an upgrade where the agent is part of Model, the tracking driver
                            // is switched on as well.
                            if (_mainViewModel.IsExcuteUpgrade && Model.IsAgent)
                            {
                                _mainViewModel.IsTrackingDriver = true;
                            }
                            _mainViewModel.InstallationViewModel.InstallCommand.Execute(sender);
                        }
                    }
                }
            }
            else if (this.rdbInstallRemoteConsole.IsChecked == true) {
                // Remote console mode clears every other component flag in Model and turns
                // InstallAip off, so only the console remains selected for InstallCommand.
                Model.IsConsole = true;
                Model.IsAgent = false;
                Model.IsImageExplorer = false;
                Model.IsMountDriver = false;
                Model.IsTaskTray = false;
                Model.IsTrackingDriver = false;
                Model.InstallAip = false;
                _mainViewModel.InstallationViewModel.InstallCommand.Execute(sender);
            }
            // Install other products
            else if (this.rdbInstallOthers.IsChecked == true) {
                // If none of the four product options is checked, SelectOtherProducts is shown and
                // the method stops. Otherwise the first checked option, in the order below,
                // chooses the executable to extract.
                if (this.rdbBEBuilder.IsChecked != true
                        && this.rdbReZoom.IsChecked != true
                        && this.rdbAAS.IsChecked != true
                        && this.rdbHyperBoot.IsChecked != true)
                {
                    MessageBox.Show(
                        this._mainViewModel.GetLocalizationValue("SelectOtherProducts")
                    );
                    return;
                }
                
                if (this.rdbBEBuilder.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.BEBuilderExeName);
                }
                else if (this.rdbHyperBoot.IsChecked == true) 
                {
                    this.ExtractExeInstaller(PrineFen.HyperBootExeName);
                }
                else if (this.rdbReZoom.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.ReZoomExeName);
                }
                else if (this.rdbAAS.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.AASExeName);
                }
            }
            else if (this.rdbUninstall.IsChecked == true) {
                // Runs the uninstall command registered in Model and closes the installer; see
                // UninstallInstalledVersion.
                this.UninstallInstalledVersion();
            }
        }

        /// <summary>
        /// Handles the second column's button. As in OnInstall_Click, chkCreateMsi2 takes priority,
        /// then modify, uninstall and other products are tested in that order.
        /// </summary>
        private void UninstallBtn_Click(object sender, RoutedEventArgs e) {
            var viewModel = this._mainViewModel.InstallationViewModel;
            if (this.chkCreateMsi2.IsChecked == true) {
                this.ExtractMsiInstaller();
            }
            else if (this.rdbModify2.IsChecked == true) {
                KeyVerifyViewModel _cKeyVM = _mainViewModel.InstallationViewModel.KeyVerifyViewModel;
                // Unlike the install path, the key data is copied to Model before VerifyKey runs,
                // so Model holds the entered key even when verification then fails.
                Model.D1EncodedData = _cKeyVM.D1EncodedData;
                Model.S1EncodedData = _cKeyVM.S1EncodedData;
                Model.KeyLangEncodedData = _cKeyVM.KeyLangEncodedData;
                Model.ProductKey = _cKeyVM.Key;
                _cKeyVM.VerifyKey();
                if (_cKeyVM.IsKeyValid) {
                    _mainViewModel.IsExcuteModify = true;
                    viewModel.InstallCommand.Execute(sender);
                }
                // FreeDll runs whether the key turned out valid or not.
                ActivationHelper.FreeDll();
            }
            else if (this.rdbUninstall2.IsChecked == true) {
                // A locked install shows UninstallLocked and closes the whole installer rather
                // than returning to the window.
                if (this.IsUninstallLocked()) {
                    MessageBox.Show(
                        this._mainViewModel.GetLocalizationValue("UninstallLocked")
                    );
                    CloseInstaller();
                    return;
                }
                // IsExcuteUninstall is set before UninstallCommand executes.
                _mainViewModel.IsExcuteUninstall = true;
                viewModel.UninstallCommand.Execute(sender);
                ActivationHelper.FreeDll();
            }
            else if (this.rdbInstallOthers2.IsChecked == true) 
            {
                if (this.rdbBEBuilder2.IsChecked != true
                        && this.rdbReZoom2.IsChecked != true
                        && this.rdbAAS2.IsChecked != true
                        && this.rdbHyperBoot2.IsChecked != true)
                {
                    MessageBox.Show(
                        this._mainViewModel.GetLocalizationValue("SelectOtherProducts")
                    );
                    return;
                }

                if (this.rdbBEBuilder2.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.BEBuilderExeName);
                }
                else if (this.rdbHyperBoot2.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.HyperBootExeName);
                }
                else if (this.rdbReZoom2.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.ReZoomExeName);
                }
                else if (this.rdbAAS2.IsChecked == true)
                {
                    this.ExtractExeInstaller(PrineFen.AASExeName);
                }
            }
        }

        private void UninstallInstalledVersion()
        {
            // With no registered uninstall command, nothing happens and the window stays open.
            if (!string.IsNullOrEmpty(Model.UninstallString))
            {
                // Release dll resource before close
                ActivationHelper.FreeDll();

                // RunCmd comes from the statically imported MainBA. The installer closes as soon
                // as that call returns.
                RunCmd(Model.UninstallString);
                CloseInstaller();
            }
        }

        private void ExtractMsiInstaller()
        {
            // The task gets the key text currently held by KeyVerifyViewModel. This path does not
            // verify it first.
            var task = new ExtractMsiInstallerTask(_mainViewModel.InstallationViewModel.KeyVerifyViewModel.Key);
            task.TaskStartEvent += this.StartExtractMsiEvent;
            task.TaskCompleteEvent += this.CompleteExtractMsiEvent;
            task.TaskFailedEvent += this.FailedExtractMsiEvent;
            // Run executes on a new background thread so the window stays responsive, and as a
            // background thread it does not keep the process alive once the UI shuts down. Events
            // raised from Run arrive on that thread, which is why each handler below goes through
            // Dispatcher.BeginInvoke before touching controls.
            Thread thread = new Thread(task.Run)
            {
                IsBackground = true
            };
            thread.Start();
        }

        private void CompleteExtractMsiEvent()
        {
            // Hides the loading overlay and reports MsiCreatedText. MessageBox.Show blocks until
            // it is dismissed, so the installer closes only after the user confirms.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingGrid.Visibility = Visibility.Hidden;
                MessageBox.Show(_mainViewModel.GetLocalizationValue("MsiCreatedText"));
                CloseInstaller();
            }));
        }

        public void StartExtractMsiEvent()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingGrid.Visibility = Visibility.Visible;
            }));
        }

        public void FailedExtractMsiEvent(String errorMsg)
        {
            // On failure the overlay is hidden and the task's message is shown, and the window
            // stays open.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingGrid.Visibility = Visibility.Hidden;
                MessageBox.Show(errorMsg);
            }));
        }

        public void ExtractExeInstaller(String exeFullName)
        {
            // Same pattern as ExtractMsiInstaller, for the executable named by exeFullName.
            var task = new ExtractExeInstallerTask(exeFullName);
            task.TaskStartEvent += this.StartExtractExeEvent;
            task.TaskCompleteEvent += this.CompleteExtractExeEvent;
            task.TaskFailedEvent += this.FailedExtractExeEvent;
            Thread thread = new Thread(task.Run)
            {
                IsBackground = true
            };
            thread.Start();
        }

        private void CompleteExtractExeEvent(String exeFilePath)
        {
            // Receives the path of the extracted executable and starts it with LaunchApp. It then
            // sleeps for one second on the UI thread, during which the window does not respond,
            // before closing the installer.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingGrid.Visibility = Visibility.Hidden;

                LaunchApp(exeFilePath);
                Thread.Sleep(1000); 
                CloseInstaller();
            }));
        }

        public void StartExtractExeEvent()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingGrid.Visibility = Visibility.Visible;
            }));
        }

        public void FailedExtractExeEvent(String errorMsg)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingGrid.Visibility = Visibility.Hidden;
                MessageBox.Show(errorMsg);
            }));
        }

        private void CloseApp_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Steps run in order. Localization loads first so the message boxes below have their
        /// strings. The admin/FIPS check runs before DisableFipsAlgorithmPolicy, so a non-admin
        /// user on a machine with the policy on exits without touching the registry.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Localization.InitAppLanguage(this);
            Localization.LoadCustomActionDialogLocaleString();
            this.initWindowStatus();

            // A non-admin process cannot change the HKLM policy, so when the policy is on the
            // installer refuses to continue and closes.
            if (!IsRunningAsAdmin() && Model.FipsAlgorithmPolicyEnabled)
            {
                MessageBox.Show("The installer requires admin role to launch in current machine settings.", PrineFen.Product);
                MainBA.CloseInstaller();
                return;
            }

            DisableFipsAlgorithmPolicy();

            // Validates the install directory already shown in the text box.
            _mainViewModel.InstallationViewModel.ValidDir(this.InstallDirTxt.Text);
            KeyVerifyViewModel cKeyVM = _mainViewModel.InstallationViewModel.KeyVerifyViewModel;
            // Key boxes are pre-filled only when IsNSISAipInstalled is false; otherwise they are
            // left unchanged.
            if (!Model.IsNSISAipInstalled)
            {
                if (Model.IsOEMBuild)
                {
                    // Set default key for OEM build
                    this.SetDefaultProudctKeyForOEMBuild();
                }
                else
                {
                    // Read saved key from registry.
                    cKeyVM.ReadD1EncodedData(Model.D1EncodedData);
                }
            }

            // In uninstall mode, a locked install is reported and the installer closes at once.
            if (_mainViewModel.InstallationViewModel.IsUninstallMode && this.IsUninstallLocked())
            {
                MessageBox.Show(
                    _mainViewModel.GetLocalizationValue("UninstallLocked")
                );
                MainBA.CloseInstaller();
            }
        }

        /// <summary>
        /// Cleanup order: first the FIPS policy is restored, then the activation library is
        /// released, then the backup folder and the helper's temp directory are removed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            EnableFipsAlgorithmPolicy();
            ActivationHelper.FreeDll();
            this.DeleteBackupFolder();
            TmpFilesHelper.DeleteTmpDir();
        }

        #region disable fips
        /// <summary>
        /// Disable Fips Algorithm Policy
        /// </summary>
        private void DisableFipsAlgorithmPolicy()
        {
            // Writes Enabled = 0 only when Model reports the policy as on and the process is an
            // administrator, which a write under HKLM needs. OpenSubKey with true opens the key
            // writable. It returns null when the key does not exist, and then nothing changes.
            if (Model.FipsAlgorithmPolicyEnabled && IsRunningAsAdmin())
            {
                var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Model.FipsAlgorithmPolicyRegistry, true);
                if (registryKey != null)
                {
                    registryKey.SetValue("Enabled", 0);
                    registryKey.Close();
                }
            }
        }

        /// <summary>
        /// Enable Fips Algorithm Policy
        /// </summary>
        private void EnableFipsAlgorithmPolicy()
        {
            // Mirrors DisableFipsAlgorithmPolicy and sets Enabled back to 1 under the same
            // conditions. It tests the Model flag, not the registry value, so the value is
            // rewritten whenever that flag is true.
            if (Model.FipsAlgorithmPolicyEnabled && IsRunningAsAdmin())
            {
                var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Model.FipsAlgorithmPolicyRegistry, true);
                if (registryKey != null)
                {
                    registryKey.SetValue("Enabled", 1);
                    registryKey.Close();
                }
            }
        }

        /// <summary>
        /// To determine the user is running as admin.
        /// Modify the security settings when the user is running as admin.
        /// </summary>
        private bool IsRunningAsAdmin()
        {
            // Checks whether the current Windows identity belongs to the built-in Administrators
            // role. Under UAC this is true only in an elevated process.
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        #endregion

        /// <summary>
        /// Set default license key for OEM build
        /// </summary>
        private void SetDefaultProudctKeyForOEMBuild() {
            // Only the exact string "Client" selects the desktop key. Any other value, including
            // null, selects the server key.
            if (Model.WindowsInstallationType == "Client")
            {
                this._mainViewModel.InstallationViewModel.KeyVerifyViewModel.SetDefaultKey(Constants.PrineFen.OEM_PRODUCT_KEY_DESKTOP);
            }
            else
            {
                this._mainViewModel.InstallationViewModel.KeyVerifyViewModel.SetDefaultKey(Constants.PrineFen.OEM_PRODUCT_KEY_SERVER);
            }
        }

        /// <summary>
        /// Delete the backup folder
        /// </summary>
        private void DeleteBackupFolder() {
            // The machine-level TMP variable is preferred. If it is unset or blank, the current
            // user's temp path is used; for example, TMP=C:\Windows\Temp gives C:\Windows\Temp
            // plus BackupDirName.
            String tmpPath = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine);
            if (string.IsNullOrWhiteSpace(tmpPath))
            {
                tmpPath = Path.GetTempPath();
            }
            TmpFilesHelper.DeleteDirectory(Path.Combine(tmpPath, Constants.PrineFen.BackupDirName));
        }

        private void initWindowStatus() {
            // Modify mode takes precedence over uninstall mode if both are reported.
            if (this._mainViewModel.InstallationViewModel.IsModifyMode) {
                this.rdbModify2.IsChecked = true;
            }
            else if (this._mainViewModel.InstallationViewModel.IsUninstallMode) {
                this.rdbUninstall2.IsChecked = true;
            }
            // An older MSI install disables both install options and folder selection, and the
            // other-products options are enabled only in release builds.
            this.rdbInstall.IsEnabled = !this._mainViewModel.InstallationViewModel.IsOldMsiInstalled;
            this.rdbInstallRemoteConsole.IsEnabled = !this._mainViewModel.InstallationViewModel.IsOldMsiInstalled;
            this.SelectFolderBtn.IsEnabled = !this._mainViewModel.InstallationViewModel.IsOldMsiInstalled;
            this.rdbInstallOthers.IsEnabled = Model.ReleaseBuild;
            this.rdbInstallOthers2.IsEnabled = Model.ReleaseBuild;
            // Each time the window loads, the loading animation is prepared and leftover
            // extraction files are removed.
            PrepareLoadingGif();
            DeleteTmpExtractedDir();
        }

        private void DeleteTmpExtractedDir() {
            // Determine the directory, which contains extracted files by Binary element in wix, that should be deleted.
            String extractedTmpPath = Path.Combine(Path.GetTempPath(), "AttachedContainer");
            TmpFilesHelper.DeleteDirectory(extractedTmpPath);
        }

        //====================================================================================
        # region UI element event handler
        private void InstallDirTxt_TextChanged(object sender, TextChangedEventArgs e) {            
            // Every edit to the install path runs validation again.
            this._mainViewModel.InstallationViewModel.ValidDir(this.InstallDirTxt.Text);
        }

        private void LicenseTxt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this._mainViewModel.InstallationViewModel.LicenseCommand.Execute(this);
        }

        private void PrivacyTxt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this._mainViewModel.InstallationViewModel.PrivacyCommand.Execute(this);
        }

        private void MediaEl_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement mediaEl = (MediaElement)sender;
            // Moving the position back to the start restarts playback, so the loading animation
            // loops.
            mediaEl.Position = TimeSpan.FromMilliseconds(1);
        }

        private void ExpandCmps_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) 
        {
            // Each column has its own expand and collapse borders; the four handlers differ only
            // in which pair they pass.
            this.ExpandCmps_Handler(this.expandContainer, this.collapseContainer);
        }
        private void CollapseCmps_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.CollapseCmps_Handler(this.expandContainer, this.collapseContainer);
        }
        private void ExpandCmps_MouseLeftButtonUp2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ExpandCmps_Handler(this.expandContainer2, this.collapseContainer2);
        }
        private void CollapseCmps_MouseLeftButtonUp2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.CollapseCmps_Handler(this.expandContainer2, this.collapseContainer2);
        }

        /// <summary>
        /// Expanding swaps the two borders at once, then animates the visible border's height from
        /// 28 to 148 over 0.3 s.
        /// </summary>
        private void ExpandCmps_Handler(Border expandCon, Border collapseCon)
        {
            expandCon.Visibility = Visibility.Hidden;
            collapseCon.Visibility = Visibility.Visible;

            // set expand animation
            Storyboard story = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(28, 148, TimeSpan.FromSeconds(0.3));
            Storyboard.SetTarget(animation, collapseCon);
            // "(ScrollViewer.Height)" resolves to the Height property all framework elements
            // share, so the animation applies to a Border.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(ScrollViewer.Height)"));
            story.Children.Add(animation);
            story.Begin();
        }

        private void CollapseCmps_Handler(Border expandCon, Border collapseCon)
        {
            // set collapse animation
            Storyboard story = new Storyboard();
            // Collapsing runs the same animation in reverse, 148 to 28, and swaps visibility only
            // in Completed, so the panel shrinks on screen before it is hidden.
            DoubleAnimation animation = new DoubleAnimation(148, 28, TimeSpan.FromSeconds(0.3));
            Storyboard.SetTarget(animation, collapseCon);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(ScrollViewer.Height)"));
            story.Children.Add(animation);
            story.Completed += (os, oe) =>
            {
                expandCon.Visibility = Visibility.Visible;
                collapseCon.Visibility = Visibility.Hidden;
            };
            story.Begin();
        }

        private void FinishedBtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        #endregion

        //====================================================================================
        #region private method
        private void PrepareTmpDeps()
        {
            // Writes the ad GIF, the driver archive and the uninstaller into the temp directory
            // through TmpFilesHelper.
            PrepareAdGif();
            PrepareDriverDeps();
            PrepareUninstallerDeps();
        }

        private void PrepareLoadingGif()
        {
            // The loading GIF is saved to a temp file first because MediaElement.Source takes a
            // Uri, which here is that file's path.
            String FilePath = TmpFilesHelper.SaveGifToTmpDir(TmpFileName.LoadingGif);

            loadingMedia.Source = new Uri(FilePath);
        }

        private void PrepareAdGif()
        {
            TmpFilesHelper.SaveGifToTmpDir(TmpFileName.AdGif);
        }

        private void PrepareDriverDeps()
        {
            TmpFilesHelper.CopyDepFilesIntoTmpDir(TmpFileName.DriverZip);
        }

        private void PrepareUninstallerDeps()
        {
            TmpFilesHelper.CopyDepFilesIntoTmpDir(TmpFileName.Uninstaller);
        }

        private void RdbInstall_Checked(object sender, RoutedEventArgs e)
        {
            // Component selection in the first column is usable only while the install option is
            // checked; RdbInstall_Unchecked undoes this.
            this.expandContainer.IsEnabled = true;
            this.expandCmps.IsEnabled = true;
            this.selectComponentsTxt.IsEnabled = true;
        }

        private void RdbInstall_Unchecked(object sender, RoutedEventArgs e)
        {
            this.expandContainer.IsEnabled = false;
            this.expandCmps.IsEnabled = false;
            this.selectComponentsTxt.IsEnabled = false;
        }
        private void ChkCreateMsi_Click(object sender, RoutedEventArgs e)
        {
            // Recomputes enabled states for both columns. Convert.ToBoolean treats a null
            // IsChecked as false. Example: ticking chkCreateMsi on a release build with no old MSI
            // disables both install options, the other-products option, the folder button, all
            // five key boxes and component selection.
            this.rdbInstall.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked)
                                        && !this._mainViewModel.InstallationViewModel.IsOldMsiInstalled;
            this.rdbInstallRemoteConsole.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked)
                                        && !this._mainViewModel.InstallationViewModel.IsOldMsiInstalled;
            this.rdbInstallOthers.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked)
                                        && Model.ReleaseBuild;
            // The four product options use rdbInstallOthers.IsEnabled as updated just above, so
            // these lines must stay after it.
            this.rdbBEBuilder.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers.IsChecked) && this.rdbInstallOthers.IsEnabled;
            this.rdbReZoom.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers.IsChecked) && this.rdbInstallOthers.IsEnabled;
            this.rdbAAS.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers.IsChecked) && this.rdbInstallOthers.IsEnabled; 
            this.rdbHyperBoot.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers.IsChecked) && this.rdbInstallOthers.IsEnabled;
            this.SelectFolderBtn.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked)
                                        && !this._mainViewModel.InstallationViewModel.IsOldMsiInstalled;
            this.txtSubKey1.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.txtSubKey2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.txtSubKey3.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.txtSubKey4.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.txtSubKey5.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.expandContainer.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.expandCmps.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);
            this.selectComponentsTxt.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi.IsChecked);

            // The second column is recomputed from chkCreateMsi2 in the same pass.
            this.rdbModify2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked);
            this.rdbUninstall2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked);
            this.rdbInstallOthers2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked) && Model.ReleaseBuild;
            this.rdbBEBuilder2.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers2.IsChecked) && this.rdbInstallOthers2.IsEnabled;
            this.rdbReZoom2.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers2.IsChecked) && this.rdbInstallOthers2.IsEnabled;
            this.rdbAAS2.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers2.IsChecked) && this.rdbInstallOthers2.IsEnabled;
            this.rdbHyperBoot2.IsEnabled = Convert.ToBoolean(this.rdbInstallOthers2.IsChecked) && this.rdbInstallOthers2.IsEnabled;
            // These two follow rdbUninstall2.IsEnabled, set a few lines earlier, so they must stay
            // after it.
            this.uninstallProductTxt.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked) && this.rdbUninstall2.IsEnabled;
            this.keepSettingsChk.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked) && this.rdbUninstall2.IsEnabled;
            this.expandContainer2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked);
            this.expandCmps2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked);
            this.selectComponentsTxt2.IsEnabled = !Convert.ToBoolean(this.chkCreateMsi2.IsChecked);
            
            var resourceDict = Localization.GetResourceDict();
            // The main button shows the Execute resource string while an MSI is being created and
            // the Install string otherwise. Only chkCreateMsi affects this text.
            this.InstallTxt.Text = Convert.ToBoolean(this.chkCreateMsi.IsChecked) ? resourceDict["Execute"].ToString() : resourceDict["Install"].ToString();

            // Any open component panel is collapsed after the mode change.
            this.CollapseComponents();
        }

        private void RdbInstallOthers_Unchecked(object sender, RoutedEventArgs e) {
            // Unchecking either other-products option clears all eight product choices in both
            // columns. Each column's four choices are then enabled only if that column's parent
            // option is still checked.
            this.rdbBEBuilder.IsChecked = false;
            this.rdbReZoom.IsChecked = false;
            this.rdbAAS.IsChecked = false;
            this.rdbHyperBoot.IsChecked = false;

            this.rdbBEBuilder2.IsChecked = false;
            this.rdbReZoom2.IsChecked = false;
            this.rdbAAS2.IsChecked = false;
            this.rdbHyperBoot2.IsChecked = false;

            this.rdbBEBuilder.IsEnabled = this.rdbInstallOthers.IsChecked == true;
            this.rdbReZoom.IsEnabled = this.rdbInstallOthers.IsChecked == true;
            this.rdbAAS.IsEnabled = this.rdbInstallOthers.IsChecked == true;
            this.rdbHyperBoot.IsEnabled = this.rdbInstallOthers.IsChecked == true;

            this.rdbBEBuilder2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
            this.rdbReZoom2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
            this.rdbAAS2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
            this.rdbHyperBoot2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
        }

        private void RdbInstallOthers_Checked(object sender, RoutedEventArgs e) {
            // Enables each column's product choices from its own parent option, then collapses any
            // open component panel.
            this.rdbBEBuilder.IsEnabled = this.rdbInstallOthers.IsChecked == true;
            this.rdbReZoom.IsEnabled = this.rdbInstallOthers.IsChecked == true;
            this.rdbAAS.IsEnabled = this.rdbInstallOthers.IsChecked == true;
            this.rdbHyperBoot.IsEnabled = this.rdbInstallOthers.IsChecked == true;

            this.rdbBEBuilder2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
            this.rdbReZoom2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
            this.rdbAAS2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;
            this.rdbHyperBoot2.IsEnabled = this.rdbInstallOthers2.IsChecked == true;

            this.CollapseComponents();
        }

        private void RdbInstallRemoteConsole_Checked(object sender, RoutedEventArgs e)
        {
            this.CollapseComponents();
        }

        private void RdbUninstall2_Checked(object sender, RoutedEventArgs e)
        {
            this.CollapseComponents();
        }

        private void CollapseComponents()
        {
            // Only a panel that is open, meaning its collapse border is visible, is animated shut.
            if (collapseContainer.Visibility == Visibility.Visible)
            {
                CollapseCmps_Handler(this.expandContainer, this.collapseContainer);
            }
            if (collapseContainer2.Visibility == Visibility.Visible)
            {
                CollapseCmps_Handler(this.expandContainer2, this.collapseContainer2);
            }
        }

        /// <summary>
        /// Reads LC from section Main of aip.ini in the install directory and decodes it with
        /// ActivationHelper. The install counts as locked only when the character at index 9 of the
        /// decoded text is "1". A missing file, an empty LC, a decode exception, or decoded text
        /// too short for Substring (the exception is caught) all give false.
        /// </summary>
        private bool IsUninstallLocked() {
            String iniFilePath = Path.Combine(Model.InstallDirectory, "aip.ini");
            if (!File.Exists(iniFilePath))
            {
                return false;
            }
            String lC = IniHelper.GetValue("Main", "LC", "", iniFilePath);
            if (string.IsNullOrEmpty(lC))
            {
                return false;
            }
            try
            {
                String pkey = ActivationHelper.GetInstance().DecodeProductKeyRegistry(lC);
                return pkey.Substring(9, 1) == "1";
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Each component check box is enabled only while it is unchecked, so components already
        /// ticked cannot be cleared and only new ones can be added. The (bool) casts need every
        /// IsChecked to be non-null.
        /// </summary>
        private void RdbModify2_Checked(Object sender, RoutedEventArgs e) 
        {
            // enable modify
            this.chkAgent2.IsEnabled = (bool)!this.chkAgent2.IsChecked;
            this.chkMountDriver2.IsEnabled = (bool)!this.chkMountDriver2.IsChecked;
            this.chkTaskTray2.IsEnabled = (bool)!this.chkTaskTray2.IsChecked;
            this.chkTrackingDriver2.IsEnabled = (bool)!this.chkTrackingDriver2.IsChecked;
            this.chkConsole2.IsEnabled = (bool)!this.chkConsole2.IsChecked;
            this.chkImageExplorer2.IsEnabled = (bool)!this.chkImageExplorer2.IsChecked;
            this.expandContainer2.IsEnabled = true;
            this.expandCmps2.IsEnabled = true;
            this.selectComponentsTxt2.IsEnabled = true;
        }

        /// <summary>
        /// Leaving modify mode disables the second column's component panel, and RdbModify2_Checked
        /// enables it again.
        /// </summary>
        private void RdbModify2_Unchecked(Object sender, RoutedEventArgs e) 
        {
            // disable modify
            this.expandContainer2.IsEnabled = false;
            this.expandCmps2.IsEnabled = false;
            this.selectComponentsTxt2.IsEnabled = false;
        }

        #endregion
        #endregion
    }
}
