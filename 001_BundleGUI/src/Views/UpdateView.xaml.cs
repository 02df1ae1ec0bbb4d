/*
 * Binds the window to the main view model, closes the engine's splash screen once the window has
 * loaded, and shuts down its dispatcher when it closes.
 */
using BundleGUI.ViewModels;
using System.Windows.Interop;

namespace BundleGUI.Views
{
    /// <summary>
    /// The window of an /AutoUpdate run: the update state and the progress, no choices.
    /// </summary>
    public partial class UpdateView : System.Windows.Window
    {
        public UpdateView(MainViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;

            this.Loaded += (sender, e) =>
            {
                MainBA.Model.Engine.CloseSplashScreen();
                Localization.InitAppLanguage(this);
                Localization.LoadCustomActionDialogLocaleString();
            };
            this.Closed += (sender, e) =>
            {
                this.Dispatcher.InvokeShutdown();
            };

            // The handle exists before the window shows, so PlanComplete can pass it to Apply.
            viewModel.ViewWindowHandle = new WindowInteropHelper(this).EnsureHandle();
        }
    }
}
