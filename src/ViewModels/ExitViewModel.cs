namespace EmbeddedUI.ViewModels
{
    public class ExitViewModel
    {
    }
}
