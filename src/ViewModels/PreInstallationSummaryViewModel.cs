namespace EmbeddedUI.ViewModels
{
    public class PreInstallationSummaryViewModel
    {
    }
}
