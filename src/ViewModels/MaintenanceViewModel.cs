namespace EmbeddedUI.ViewModels
{
    public class MaintenanceViewModel
    {
        public const string Route = "page:maintenance";
    }
}
