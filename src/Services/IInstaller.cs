using System;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedUI.Models;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Runs the setup's action on the engine.
    /// </summary>
    public interface IInstaller
    {
        RestartOptions InstallerRestartOption { get; set; }

        bool IsInstallationCompleted { get; }

        int ExitCode { get; }

        bool IsCanceled { get; }

        /// <summary>
        /// Plans and applies the action of the current installation mode.
        /// </summary>
        /// <returns>The exit code.</returns>
        Task<int> InstallAsync(IProgress<ProgressUpdateMessage> progress, CancellationToken cancellationToken);
    }
}
