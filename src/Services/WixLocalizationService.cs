using System.Collections.Generic;
using System.Globalization;

namespace EmbeddedUI.Services
{
    // SKELETON: to be written by the localization helper.
    public class WixLocalizationService : ILocalizationService
    {
        public WixLocalizationService(string folder, SetInstallerProperty setInstallerProperty)
        {
        }

        public IReadOnlyList<CultureInfo> SupportedCultures { get; }

        public CultureInfo CurrentCulture { get; private set; }

        public void SetCurrentCulture(CultureInfo culture)
        {
            CurrentCulture = culture;
        }
    }
}
