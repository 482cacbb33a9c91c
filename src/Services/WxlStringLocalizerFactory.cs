/*
 * Hands every caller the same localizer, whatever type or base name it asks for, so all views read
 * one set of WiX string tables. The localizer reads the current culture on each lookup, so a
 * culture change shows in the next text read without creating a new localizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Gives localizers over the WiX string tables of <see cref="WixLocalizationService"/>.
    /// </summary>
    public class WxlStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly IStringLocalizer _localizer;

        public WxlStringLocalizerFactory(WixLocalizationService localizationService)
        {
            _localizer = new WxlStringLocalizer(localizationService);
        }

        public IStringLocalizer Create(Type resourceSource) => _localizer;

        public IStringLocalizer Create(string baseName, string location) => _localizer;

        /// <summary>
        /// Looks each text up in the table of the culture current at the time of the call, then in
        /// the en-US table; a missing key gives the key itself.
        /// </summary>
        private sealed class WxlStringLocalizer : IStringLocalizer
        {
            private readonly WixLocalizationService _localizationService;

            public WxlStringLocalizer(WixLocalizationService localizationService)
            {
                _localizationService = localizationService;
            }

            public LocalizedString this[string name]
            {
                get
                {
                    var value = Find(name);

                    // A missing key shows as its own name with ResourceNotFound set, so
                    // Button_Next would read Button_Next.
                    return new LocalizedString(name, value ?? name, value == null);
                }
            }

            public LocalizedString this[string name, params object[] arguments]
            {
                get
                {
                    var value = Find(name);

                    // A missing key gives the bare name and drops the arguments; a found value is
                    // formatted in the current culture, and one whose placeholders outnumber the
                    // arguments throws FormatException.
                    return value == null
                        ? new LocalizedString(name, name, true)
                        : new LocalizedString(name, string.Format(_localizationService.CurrentCulture, value, arguments));
                }
            }

            public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
            {
                // Lists only the current culture's table and ignores includeParentCultures, so
                // keys present only in the default table are not listed.
                return _localizationService.GetStrings(_localizationService.CurrentCulture).Select(x => new LocalizedString(x.Key, x.Value));
            }

            private string Find(string name)
            {
                // Example: under a German culture, a key found only in the default table returns
                // the default table's text rather than the key.
                if (_localizationService.GetStrings(_localizationService.CurrentCulture).TryGetValue(name, out var value)
                    || _localizationService.GetStrings(WixLocalizationService.DefaultCulture).TryGetValue(name, out value))
                {
                    return value;
                }

                return null;
            }
        }
    }
}
