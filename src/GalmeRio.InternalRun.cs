using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using WixToolset.BootstrapperApplicationApi;

namespace EmbeddedUI
{
    /// <summary>
    /// WPF WiX BA: the run of the wizard.
    /// </summary>
    public partial class GalmeRio
    {
        public GalmeRio()
        {
            // Created with the BA, so the installer's plan handlers find it.
            this.DtmSetupMsiPackageFeaturesState = new Dictionary<string, FeatureState>();
        }

        /// <summary>
        /// Runs the WPF application on this thread: detection starts, then either the silent action
        /// or the wizard's window runs until the app shuts down, and the engine quits with the result.
        /// </summary>
        private void InternalRun()
        {
            this.BADispatcher = Dispatcher.CurrentDispatcher;

            this.DetectMsiFeature += this.OnDetectMsiFeature;
            this.Destroy += this.OnDestroy;

            this.app = new Application();
            this.app.DispatcherUnhandledException += this.OnAppUnhandledException;

            this.InitMainWindow();

            if (this.Command.Display == Display.None)
            {
                this.app.Startup += this.RunActionSilently;
            }
            else
            {
                this.MainWindow.Show();
            }

            this.Engine.Detect();

            var result = this.app.Run();

            // Once an install ran, its exit code is the setup's result.
            this.Engine.Quit(this.installer.IsInstallationCompleted ? this.installer.ExitCode : result);
        }
    }
}
