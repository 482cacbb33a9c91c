using System;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Win32;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// Represents a prerequisite check to validate the presence of other Windows Installer.
/// </summary>
public class InstallationRunningCheck : IPrerequisiteCheck
{
    private const string _installerServiceMutexName = "Global\\_MSIExecute";

    private readonly IMutexWrapper _mutex;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstallationRunningCheck"/> class.
    /// </summary>
    public InstallationRunningCheck(IMutexWrapper mutex, IStringLocalizer stringLocalizer)
    {
        Title = stringLocalizer.GetString("AnotherInstallationRunning_Text");
        OkText = stringLocalizer.GetString("AnotherInstallationRunning_Ok");
        WarningText = stringLocalizer.GetString("AnotherInstallationRunning_Warning");
        ErrorText = stringLocalizer.GetString("AnotherInstallationRunning_Error");
        _mutex = mutex;
    }

    /// <summary>
    /// Gets the localized title of the prerequisite check.
    /// </summary>
    public LocalizedString Title { get; }

    /// <summary>
    /// Gets the localized success description.
    /// </summary>
    private LocalizedString OkText { get; }

    /// <summary>
    /// Gets the localized warning description.
    /// </summary>
    private LocalizedString WarningText { get; }

    /// <summary>
    /// Gets the localized error description.
    /// </summary>
    private LocalizedString ErrorText { get; }

    /// <summary>
    /// Gets or sets a value indicating whether it is a warning message.
    /// </summary>
    public bool IsWarning { get; set; }

    /// <summary>
    /// Performs an asynchronous validation to determine if another installer is running.
    /// </summary>
    public async Task<PrerequisiteCheckResult> ValidateAsync()
    {
        // Runs on a worker thread because the mutex wait below can block for up to five seconds.
        return await Task.Run(Validate);
    }

    private PrerequisiteCheckResult Validate()
    {
        try
        {
            // We need the SYNCHRONIZE privilege (1048576u) to be able to open and wait on the mutex handle.
            // We are not allowed to create the mutex explicitly, because it is created and owned by msiexec.

            using (var otherInstallation = _mutex.OpenExisting(_installerServiceMutexName, MutexRights.Synchronize))
            {
                // Wait whether msiexec released his mutex.

                if (otherInstallation.WaitOne(TimeSpan.FromSeconds(5), false) == false)
                {
                    // A held installer mutex yields a warning or an error depending on IsWarning,
                    // which defaults to false and so gives an error.
                    return IsWarning ? PrerequisiteCheckResult.Warning(WarningText) : PrerequisiteCheckResult.Error(ErrorText);
                }

                // The wait took the installer's mutex: it is given back at once, so that later
                // installations are not blocked by this process.
                otherInstallation.ReleaseMutex();
            }
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            // This exception accure if the mutex does not exist and no other process has opened it.
        }
        catch (ObjectDisposedException)
        {
        }

        // A missing or disposed mutex, or one released within five seconds, means no other
        // installation is running.
        return PrerequisiteCheckResult.Ok(OkText);
    }
}
