/*
 * Four values; PromptAtEnd and AutomaticAtEnd are aliases of the members just above them.
 */
namespace EmbeddedUI.Models
{
    public enum RestartOptions
    {
        NoRestart,
        UnknownRestartType,
        PromptAtEnd = UnknownRestartType,
        RestartRequired,
        AutomaticAtEnd = RestartRequired,
        Suppress,
    }
}
