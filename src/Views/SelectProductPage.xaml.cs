/*
 * Code-behind for the product selection page; it only loads the control's XAML content.
 */
namespace EmbeddedUI.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    [ExcludeFromCodeCoverage]
    public partial class SelectProductPage : UserControl
    {
        public SelectProductPage()
        {
            InitializeComponent();
        }
    }
}
