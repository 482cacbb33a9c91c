using System.Collections.Generic;
using EmbeddedUI.Models;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// The features of the DTM setup package that the user can select.
    /// </summary>
    public interface IFeatureProvider
    {
        IReadOnlyList<Feature> Features { get; }

        /// <summary>
        /// Hands the selected features to the install as the installer property ADDLOCAL.
        /// </summary>
        void ApplySelection();
    }
}
