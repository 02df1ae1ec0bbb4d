/*
 * Turns WiX bootstrapper engine callbacks into bindable progress values and texts for the
 * installer UI. The constructor subscribes to the engine events once. The planning callbacks reset
 * state and record which packages will execute. The apply and package callbacks set the headline
 * texts. The cache and execute callbacks combine their percentages into Progress and also feed
 * EntireProgress and PackageProgress. Every progress and MSI-message callback answers the engine
 * with Cancel once main.Canceled is set, so a cancel from the UI takes effect at the next
 * callback, and most handlers run under a lock on the instance.
 */
using BundleGUI.Enums;
using BundleGUI.helpers;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BundleGUI.ViewModels
{
    /// <summary>
    /// Each settable property below raises its change notification only when the value really
    /// changes, so repeated callbacks carrying the same value cause no UI refresh.
    /// </summary>
    public class ProgressViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Starts at -1 so the first PrintConsoleProgress call prints even at 0 percent; it only
        /// grows, so each percentage is printed at most once.
        /// </summary>
        private int _consoleProgress = -1;
        private MainViewModel main;
        /// <summary>
        /// Maps a package id to its zero-based position among the packages planned to execute; e.g.
        /// if A, B and C are planned and B has no execute action, A maps to 0 and C to 1.
        /// </summary>
        private Dictionary<string, int> executingPackageOrderIndex;
        /// <summary>
        /// Number of apply phases; the cache and execute handlers divide by it, so it has to be set
        /// before they run.
        /// </summary>
        private int progressPhases;

        private int progress;
        /// <summary>
        /// Latest cache and execute percentages, each 0 to 100 from the engine; they are summed and
        /// then divided by progressPhases to give Progress.
        /// </summary>
        private int cacheProgress;
        private int executeProgress;
        private string message;

        private int _entireProgress;
        private int _packageProgress;
        private string _entireProgressMsg;
        private string _entireProgressSubMsg;
        private string _packageProgressMsg;
        private string _packageProgressSubMsg;

        public ProgressViewModel(MainViewModel main)
        {
            this.main = main;
            this.executingPackageOrderIndex = new Dictionary<string, int>();

            this.main.PropertyChanged += this.MainPropertyChanged;

            MainBA.Model.Bootstrapper.ExecuteMsiMessage += this.ExecuteMsiMessage;
            MainBA.Model.Bootstrapper.ExecuteProgress += this.ExecuteProgress;
            MainBA.Model.Bootstrapper.PlanBegin += this.PlanBegin;
            MainBA.Model.Bootstrapper.PlanPackageComplete += this.PlanPackageComplete;
            MainBA.Model.Bootstrapper.ApplyPhaseCount += this.ApplyPhaseCount;
            MainBA.Model.Bootstrapper.Progress += this.ApplyProgress;
            MainBA.Model.Bootstrapper.CacheAcquireProgress += this.CacheAcquireProgress;
            MainBA.Model.Bootstrapper.CacheComplete += this.CacheComplete;
            MainBA.Model.Bootstrapper.ApplyBegin += this.ApplyBegin;
            MainBA.Model.Bootstrapper.ExecutePackageBegin += this.ExecutePackageBegin;
            MainBA.Model.Bootstrapper.ExecutePackageComplete += this.ExecutePackageComplete;
        }

        /// <summary>
        /// True only while main is Applying; this property has no setter, so MainPropertyChanged
        /// raises its notification when InstallState changes.
        /// </summary>
        public bool ProgressEnabled => this.main.InstallState == InstallationState.Applying;

        public int Progress
        {
            get { return this.progress; }
            set
            {
                if (this.progress != value)
                {
                    this.progress = value;
                    this.OnPropertyChanged("Progress");
                }
            }
        }

        public string Message
        {
            get { return this.message; }
            set
            {
                if (this.message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        public string EntireProgressMsg
        {
            get
            {
                return _entireProgressMsg;
            }
            set
            {
                if (_entireProgressMsg != value)
                {
                    _entireProgressMsg = value;
                    this.OnPropertyChanged("EntireProgressMsg");
                }
            }
        }

        public string EntireProgressSubMsg
        {
            get
            {
                return _entireProgressSubMsg;
            }
            set
            {
                if (_entireProgressSubMsg != value)
                {
                    _entireProgressSubMsg = value;
                    this.OnPropertyChanged("EntireProgressSubMsg");
                }
            }
        }

        public string PackageProgressMsg
        {
            get
            {
                return _packageProgressMsg;
            }
            set
            {
                if (_packageProgressMsg != value)
                {
                    _packageProgressMsg = value;
                    this.OnPropertyChanged("PackageProgressMsg");
                }
            }
        }

        public string PackageProgressSubMsg
        {
            get
            {
                return _packageProgressSubMsg;
            }
            set
            {
                if (_packageProgressSubMsg != value)
                {
                    _packageProgressSubMsg = value;
                    this.OnPropertyChanged("PackageProgressSubMsg");
                }
            }
        }

        public int EntireProgress
        {
            get
            {
                return _entireProgress;
            }
            set
            {
                if (_entireProgress != value)
                {
                    _entireProgress = value;
                    this.OnPropertyChanged("EntireProgress");
                }
            }
        }

        public int PackageProgress
        {
            get
            {
                return _packageProgress;
            }
            set
            {
                if (_packageProgress != value)
                {
                    _packageProgress = value;
                    this.OnPropertyChanged("PackageProgress");
                }
            }
        }

        private void MainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("InstallState" == e.PropertyName)
            {
                this.OnPropertyChanged("ProgressEnabled");
                // Also re-announces EntireProgress so bound views re-read it together with the
                // enabled state.
                this.OnPropertyChanged("EntireProgress");
            }
        }

        private void PlanBegin(object sender, PlanBeginEventArgs e)
        {
            lock (this)
            {
                // Cleared at the start of each plan because PlanPackageComplete uses Add, which
                // throws if a key from an earlier plan is still present.
                this.executingPackageOrderIndex.Clear();

                //设置EntireProgress的数据
                this.EntireProgressMsg = main.InstallationViewModel.IsInstall ? main.GetLocalizationValue("InstallProgress") : main.GetLocalizationValue("UninstallProgress");
                // The same install or uninstall text fills the sub-message and both package labels
                // until execution replaces them.
                string msg = main.InstallationViewModel.IsInstall ? main.GetLocalizationValue("Installing") + "..." : main.GetLocalizationValue("Uninstalling") + "...";
                this.EntireProgressSubMsg = msg;

                //设置PackageProgress的数据
                this.PackageProgressMsg = msg;
                this.PackageProgressSubMsg = msg;
            }
        }

        private void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            // Packages with no execute action are skipped, so the index counts only packages that
            // will run.
            if (ActionState.None != e.Execute)
            {
                lock (this)
                {
                    // Count taken before Add gives the next zero-based position.
                    this.executingPackageOrderIndex.Add(e.PackageId, this.executingPackageOrderIndex.Count);
                }
            }
        }

        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                // Only ActionStart messages change the text; other MSI message types only get
                // their Result set.
                if (e.MessageType == InstallMessage.ActionStart)
                {
                    string msg = e.Message;
                    string flagStr = "File: ";

                    // Everything from "File: " onwards is cut, e.g. "Copying new files File:
                    // a.dll" becomes "Copying new files " with its trailing space kept.
                    if (e.Message.Contains(flagStr))
                    {
                        msg = e.Message.Substring(0, e.Message.IndexOf(flagStr));
                    }
                    //设置PackageProgress的数据
                    this.PackageProgressSubMsg = msg;
                    this.Message = msg;

                    // Logs the overall percentage together with the current action text.
                    MainBA.OutputMessage("Progress: " + EntireProgress.ToString() + " Message: " + PackageProgressSubMsg);
                }
                // Set for every MSI message, not only ActionStart, so a cancel is passed on at
                // once.
                e.Result = main.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void ApplyPhaseCount(object sender, ApplyPhaseCountArgs e)
        {
            this.progressPhases = e.PhaseCount;
        }

        private void ApplyProgress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                // This generic progress event supplies no values used here; the handler only
                // relays cancellation.
                e.Result = main.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                this.cacheProgress = e.OverallPercentage;
                // Example with 2 phases: cache at 60 and execute at 0 gives (60 + 0) / 2 = 30;
                // integer division drops any fraction.
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;

                e.Result = main.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            lock (this)
            {
                // Forces the cache share to 100, so with 2 phases Progress reaches at least 50
                // even if the last acquire report was lower.
                this.cacheProgress = 100;
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;
            }
        }

        private void ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                this.executeProgress = e.OverallPercentage;
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;
                // In embedded display mode the package percentage and the combined Progress are
                // forwarded to the parent engine.
                if (MainBA.Model.Command.Display == Display.Embedded)
                {
                    MainBA.Model.Engine.SendEmbeddedProgress(e.ProgressPercentage, this.Progress);
                }
                // EntireProgress shows the engine's overall execute percentage, not the combined
                // Progress value.
                this.PackageProgress = e.ProgressPercentage;
                this.EntireProgress = e.OverallPercentage;

                e.Result = main.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void PrintConsoleProgress()
        {
            // Prints only when the overall percentage has risen above the last printed value.
            if(_consoleProgress < EntireProgress)
            {
                _consoleProgress = EntireProgress;
                MainBA.OutputMessage("Progress: " + EntireProgress.ToString());
            }
        }

        /// <summary>
        /// Sets the headline texts again at apply start; unlike PlanBegin it leaves
        /// PackageProgressSubMsg untouched, and it takes no lock.
        /// </summary>
        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            //设置EntireProgress的数据
            this.EntireProgressMsg = main.InstallationViewModel.IsInstall ? main.GetLocalizationValue("InstallProgress") : main.GetLocalizationValue("UninstallProgress");
            string msg = main.InstallationViewModel.IsInstall ? main.GetLocalizationValue("Installing") + "..." : main.GetLocalizationValue("Uninstalling") + "...";
            this.EntireProgressSubMsg = msg;

            //设置PackageProgress的数据
            this.PackageProgressMsg = msg;
        }

        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            //设置PackageProgress的数据
            PackageProgress = 0;
            // The label shows the raw package id, e.g. the localized "Installing" text, a space,
            // then the id.
            string message = main.InstallationViewModel.IsInstall ? main.GetLocalizationValue("Installing") + " ": main.GetLocalizationValue("Uninstalling") + " ";
            message += e.PackageId;
            this.EntireProgressSubMsg = message;
            this.PackageProgressMsg = message;
        }

        /// <summary>
        /// Fills the package bar when a package ends; the completion status in the event arguments
        /// is not checked.
        /// </summary>
        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            //设置PackageProgress的数据
            PackageProgress = 100;
        }
    }
}
