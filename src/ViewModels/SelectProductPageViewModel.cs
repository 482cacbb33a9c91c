namespace EmbeddedUI.ViewModels
{
    public class SelectProductPageViewModel
    {
    }
}
