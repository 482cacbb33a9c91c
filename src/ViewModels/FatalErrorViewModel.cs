namespace EmbeddedUI.ViewModels
{
    public class FatalErrorViewModel
    {
    }
}
