namespace EmbeddedUI.ViewModels
{
    public class ProgressViewModel
    {
    }
}
