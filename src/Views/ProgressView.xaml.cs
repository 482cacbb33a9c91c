/*
 * Code-behind for the progress view; it only loads the control's XAML content.
 */
namespace EmbeddedUI.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    [ExcludeFromCodeCoverage]
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
