using System.Threading.Tasks;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// A check of the system that runs before the installation.
/// </summary>
public interface IPrerequisiteCheck
{
    LocalizedString Title { get; }

    Task<PrerequisiteCheckResult> ValidateAsync();
}
