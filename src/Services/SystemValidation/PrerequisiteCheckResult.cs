/*
 * An immutable status and detail pair, made through the constructor or the three factories; no
 * factory gives Checking.
 */
namespace EmbeddedUI.Services.SystemValidation;

/// <summary>
/// The result of a prerequisite check.
/// </summary>
public class PrerequisiteCheckResult
{
    public PrerequisiteCheckResult(CheckResultStatus status, string detail)
    {
        Status = status;
        Detail = detail;
    }

    public CheckResultStatus Status { get; }

    public string Detail { get; }

    public static PrerequisiteCheckResult Ok(string detail) => new PrerequisiteCheckResult(CheckResultStatus.Ok, detail);

    public static PrerequisiteCheckResult Warning(string detail) => new PrerequisiteCheckResult(CheckResultStatus.Warning, detail);

    /// <summary>
    /// Gives the Failed value, since Error is its alias in CheckResultStatus.
    /// </summary>
    public static PrerequisiteCheckResult Error(string detail) => new PrerequisiteCheckResult(CheckResultStatus.Error, detail);
}
