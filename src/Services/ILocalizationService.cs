/*
 * Exposes CurrentCulture read-only; nothing here lets a caller change it.
 */
using System.Globalization;

namespace EmbeddedUI.Services
{
    public interface ILocalizationService
    {
        CultureInfo CurrentCulture { get; }
    }
}
