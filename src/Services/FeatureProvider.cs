using System.Collections.Generic;
using EmbeddedUI.Models;

namespace EmbeddedUI.Services
{
    // SKELETON: to be written by the services helper.
    public class FeatureProvider : IFeatureProvider
    {
        public IReadOnlyList<Feature> Features { get; }

        public void ApplySelection()
        {
        }
    }
}
