namespace EmbeddedUI.ViewModels
{
    public class HelpPageViewModel
    {
    }
}
