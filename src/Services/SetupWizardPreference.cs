using System.Globalization;
using System.Linq;
using DTMSetup.Registry;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Chooses the setup's language when none was asked for on the command line.
    /// </summary>
    public class SetupWizardPreference
    {
        private readonly WixLocalizationService _localizationService;

        public SetupWizardPreference(WixLocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        /// <summary>
        /// In maintenance the language the library was installed in, else the system's UI language,
        /// else en-US; a language counts only if a string table holds it.
        /// </summary>
        public void SetDefaultCulture(bool isMaintenance)
        {
            var supported = _localizationService.SupportedCultures;
            var registryLcid = isMaintenance ? RegistryHelper.GetRegistrySetupLanguage() : 0;

            var culture = supported.FirstOrDefault(x => x.LCID == registryLcid)
                ?? supported.FirstOrDefault(x => x.Name == CultureInfo.CurrentUICulture.Name)
                ?? WixLocalizationService.DefaultCulture;

            _localizationService.SetCurrentCulture(culture);
        }
    }
}
