using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using WUApiLib;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// Represents a prerequisite check to validate whether a system reboot is currently pending.
/// </summary>
public class NoPendingRebootCheck : IPrerequisiteCheck
{
    private readonly SystemInformation _systemInformation;

    /// <summary>
    /// Initializes a new instance of the <see cref="NoPendingRebootCheck"/> class.
    /// </summary>
    public NoPendingRebootCheck(SystemInformation systemInformation, IStringLocalizer stringLocalizer)
    {
        Title = stringLocalizer.GetString("SystemRebootPending_Text");
        OkText = stringLocalizer.GetString("SystemRebootPending_Ok");
        WarningText = stringLocalizer.GetString("SystemRebootPending_Warning");
        ErrorText = stringLocalizer.GetString("SystemRebootPending_Error");
        _systemInformation = systemInformation;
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
    /// Performs an asynchronous validation to determine if a system reboot is pending.
    /// </summary>
    public Task<PrerequisiteCheckResult> ValidateAsync()
    {
        return Task.FromResult(Validate());
    }

    private PrerequisiteCheckResult Validate()
    {
        // The value is read synchronously on the calling thread.
        if (_systemInformation.RebootRequired)
        {
            // IsWarning defaults to false, so a pending reboot is an error unless the caller opts
            // into a warning.
            return IsWarning
                ? PrerequisiteCheckResult.Warning(WarningText)
                : PrerequisiteCheckResult.Error(ErrorText);
        }

        return PrerequisiteCheckResult.Ok(OkText);
    }
}
