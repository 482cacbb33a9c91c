namespace EmbeddedUI.ViewModels
{
    public class SystemValidationPageViewModel
    {
        public const string Route = "page:validation";
    }
}
