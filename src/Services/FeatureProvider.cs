/*
 * Turns one package's feature rows in the bundle data into the selectable feature list, and writes
 * the user's choice back as the ADDLOCAL property. The list is built on the first read of Features
 * and then kept, so later changes to the installation mode or to the detected feature states do
 * not rebuild it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EmbeddedUI.Models;
using WixToolset.BootstrapperApplicationApi;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// The features of the DTM setup package, read from the bundle data.
    /// </summary>
    public class FeatureProvider : IFeatureProvider
    {
        private const string BundleDataFileName = "BootstrapperApplicationData.xml";
        private const string PackageId = "DTMSetupMSI";
        private const string ContainerUpdateFeature = "ContainerUpdate";

        private readonly IResourceReader _resourceReader;
        private readonly GalmeRio _bootstrapperApplication;
        private readonly SetupApplicationInfo _setupApplicationInfo;
        private readonly SetInstallerProperty _setInstallerProperty;
        private IReadOnlyList<Feature> _features;

        public FeatureProvider(IResourceReader resourceReader, GalmeRio bootstrapperApplication, SetupApplicationInfo setupApplicationInfo, SetInstallerProperty setInstallerProperty)
        {
            _resourceReader = resourceReader;
            _bootstrapperApplication = bootstrapperApplication;
            _setupApplicationInfo = setupApplicationInfo;
            _setInstallerProperty = setInstallerProperty;
        }

        /// <summary>
        /// Read on first use, so the selection follows the mode set before the selection page opens.
        /// </summary>
        public IReadOnlyList<Feature> Features => _features ??= ReadFeatures();

        public void ApplySelection()
        {
            // Example: selected features A and C give ADDLOCAL set to A,C; with none selected it
            // is set to an empty string.
            _setInstallerProperty("ADDLOCAL", string.Join(",", Features.Where(x => x.IsSelected).Select(x => x.Id)));
        }

        private List<Feature> ReadFeatures()
        {
            // Rows are matched by local name, whatever their XML namespace; malformed text, or two
            // rows sharing a Feature id in the ToDictionary below, throws at the first Features
            // read.
            var infos = XDocument.Parse(_resourceReader.ReadAllText(BundleDataFileName))
                .Descendants()
                .Where(x => x.Name.LocalName == "WixPackageFeatureInfo" && (string)x.Attribute("Package") == PackageId)
                .ToList();

            // Features that are the parent of others are the groups; the others are selectable.
            var titles = infos.ToDictionary(x => (string)x.Attribute("Feature"), x => (string)x.Attribute("Title"));
            var parents = infos.Select(x => (string)x.Attribute("Parent")).ToHashSet();
            var isMaintenance = _setupApplicationInfo.InstallationMode == InstallationMode.Modify;

            // Example: rows Tools with no parent, DevA and DevB with parent Tools, and
            // ContainerUpdate give DevA and DevB, grouped under Tools' title; a parent with no row
            // of its own gives an empty group.
            return (from info in infos
                    let id = (string)info.Attribute("Feature")
                    where id != ContainerUpdateFeature && !parents.Contains(id)
                    select new Feature
                    {
                        // The long cast below throws on a row with no Size, while a missing Title
                        // gives null.
                        Id = id,
                        Title = (string)info.Attribute("Title"),
                        Size = (long)info.Attribute("Size"),
                        Group = titles.GetValueOrDefault((string)info.Attribute("Parent") ?? string.Empty) ?? string.Empty,
                        IsSelected = !isMaintenance || IsInstalled(id),
                    }).ToList();
        }

        private bool IsInstalled(string featureId)
        {
            // A feature with no recorded state, or any state but Local, counts as not installed.
            return _bootstrapperApplication.DtmSetupMsiPackageFeaturesState.TryGetValue(featureId, out var state) && state == FeatureState.Local;
        }
    }
}
