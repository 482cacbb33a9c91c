namespace EmbeddedUI.ViewModels
{
    public class LanguageSelectionViewModel
    {
        public const string Route = "page:language";
    }
}
