/*
 * Code-behind for the product overview page; it only loads the control's XAML content.
 */
namespace EmbeddedUI.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    [ExcludeFromCodeCoverage]
    public partial class OverviewProductPage : UserControl
    {
        public OverviewProductPage()
        {
            InitializeComponent();
        }
    }
}
