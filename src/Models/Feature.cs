using CommunityToolkit.Mvvm.ComponentModel;

namespace EmbeddedUI.Models
{
    /// <summary>
    /// A feature of the DTM setup package that the user can select.
    /// </summary>
    public partial class Feature : ObservableObject
    {
        public string Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The title of the parent feature the feature is grouped under.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// The size in bytes.
        /// </summary>
        public long Size { get; set; }

        [ObservableProperty]
        private bool _isSelected;
    }
}
