using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Holds the setup's languages: one WiX string table (<c>*.wxl</c>) per culture in the working folder.
    /// </summary>
    public class WixLocalizationService : ILocalizationService
    {
        /// <summary>
        /// The culture used until another is set, and the one whose table fills in missing texts.
        /// </summary>
        public static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en-US");

        private static readonly XNamespace _wxl = "http://wixtoolset.org/schemas/v4/wxl";

        private readonly Dictionary<string, IReadOnlyDictionary<string, string>> _tables = new Dictionary<string, IReadOnlyDictionary<string, string>>();
        private readonly SetInstallerProperty _setInstallerProperty;

        /// <summary>
        /// Reads every string table of <paramref name="folder"/> once.
        /// </summary>
        public WixLocalizationService(string folder, SetInstallerProperty setInstallerProperty)
        {
            _setInstallerProperty = setInstallerProperty;

            var cultures = new List<CultureInfo>();

            foreach (var file in Directory.GetFiles(folder, "*.wxl").OrderBy(x => x, StringComparer.Ordinal))
            {
                var root = XDocument.Load(file).Root;
                var culture = CultureInfo.GetCultureInfo((string)root.Attribute("Culture"));

                cultures.Add(culture);
                _tables[culture.Name] = root.Elements(_wxl + "String").ToDictionary(x => (string)x.Attribute("Id"), x => (string)x.Attribute("Value"));
            }

            SupportedCultures = cultures;
        }

        public IReadOnlyList<CultureInfo> SupportedCultures { get; }

        public CultureInfo CurrentCulture { get; private set; } = DefaultCulture;

        /// <summary>
        /// Switches the setup's language and passes its LCID to the installer as <c>BOLANGUAGE</c>.
        /// </summary>
        public void SetCurrentCulture(CultureInfo culture)
        {
            CurrentCulture = culture;

            _setInstallerProperty("BOLANGUAGE", culture.LCID.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets the texts of <paramref name="culture"/> by key; empty when no table holds that culture.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetStrings(CultureInfo culture)
        {
            return _tables.TryGetValue(culture.Name, out var table) ? table : new Dictionary<string, string>();
        }
    }
}
