namespace EmbeddedUI.Services
{
    // SKELETON: to be written by the localization helper.
    public class SetupWizardPreference
    {
        public SetupWizardPreference(WixLocalizationService localizationService)
        {
        }

        public void SetDefaultCulture(bool isMaintenance)
        {
        }
    }
}
