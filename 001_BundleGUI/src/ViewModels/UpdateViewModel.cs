using BundleGUI.Enums;
using System.ComponentModel;

namespace BundleGUI.ViewModels
{
    /// <summary>
    /// State of an /AutoUpdate run. It follows main.InstallState, which InstallationViewModel sets
    /// from the engine's events, so State is already up to date when DetectComplete decides
    /// whether the run goes on.
    /// </summary>
    public class UpdateViewModel : PropertyNotifyBase
    {
        private MainViewModel main;

        private UpdateState state;

        public UpdateViewModel(MainViewModel main)
        {
            this.main = main;
            this.State = UpdateState.Initializing;
            this.main.PropertyChanged += this.MainPropertyChanged;
        }

        public UpdateState State
        {
            get { return this.state; }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.OnPropertyChanged("State");
                }
            }
        }

        private void MainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("InstallState" != e.PropertyName)
            {
                return;
            }

            switch (this.main.InstallState)
            {
                case InstallationState.Detecting:
                    this.State = UpdateState.Checking;
                    break;
                case InstallationState.Waiting:
                    this.State = this.main.InstallationViewModel.Upgrade ? UpdateState.Available : UpdateState.Current;
                    break;
                case InstallationState.Failed:
                    this.State = UpdateState.Failed;
                    break;
            }
        }
    }
}
