using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;
using DTMSetup.Registry;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// Represents a prerequisite check to validate the presence of a newer FDT 1.2.1 library version.
/// </summary>
[ExcludeFromCodeCoverage]
public class NewerDtmLibraryCheck : IPrerequisiteCheck
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NewerDtmLibraryCheck"/> class.
    /// </summary>
    public NewerDtmLibraryCheck(IStringLocalizer stringLocalizer)
    {
        Title = stringLocalizer.GetString("NewerSetupValidation_Text");
        OkText = null;
        WarningText = stringLocalizer.GetString("NewerSetupValidation_Result");
        ErrorText = stringLocalizer.GetString("NewerSetupValidation_Result");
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
    /// Performs an asynchronous validation to determine if a later FDT 1.2.1 library version is already installed.
    /// </summary>
    public Task<PrerequisiteCheckResult> ValidateAsync()
    {
        // Compares against the version of this executing assembly, not the package being
        // installed.
        if (RegistryHelper.NewVersionAlreadyInstalled(Assembly.GetExecutingAssembly().GetName().Version))
        {
            // A newer version always gives an error; the warning text set in the constructor is
            // not used here.
            return Task.FromResult(new PrerequisiteCheckResult(CheckResultStatus.Error, ErrorText));
        }

        // Success carries a null text because OkText is always null.
        return Task.FromResult(new PrerequisiteCheckResult(CheckResultStatus.Success, OkText));
    }
}
