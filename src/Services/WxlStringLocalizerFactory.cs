using System;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services
{
    // SKELETON: to be written by the localization helper.
    public class WxlStringLocalizerFactory : IStringLocalizerFactory
    {
        public WxlStringLocalizerFactory(WixLocalizationService localizationService)
        {
        }

        public IStringLocalizer Create(Type resourceSource) => throw new NotImplementedException();

        public IStringLocalizer Create(string baseName, string location) => throw new NotImplementedException();
    }
}
