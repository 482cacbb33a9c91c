/*
 * Four states; Success and Error alias Ok and Failed.
 */
namespace EmbeddedUI.Services.SystemValidation;

public enum CheckResultStatus
{
    Checking,
    Ok,
    Success = Ok,
    Warning,
    Failed,
    Error = Failed,
}
