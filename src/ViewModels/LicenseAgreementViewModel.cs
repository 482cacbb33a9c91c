namespace EmbeddedUI.ViewModels
{
    public class LicenseAgreementViewModel
    {
        public const string Route = "page:license";
    }
}
