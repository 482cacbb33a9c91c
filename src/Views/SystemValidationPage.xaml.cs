/*
 * Code-behind for the system validation page; it only loads the control's XAML content.
 */
namespace EmbeddedUI.Views
{
    using System.Windows.Controls;
    using EmbeddedUI.ViewModels.SystemValidation;

    public partial class SystemValidationPage : UserControl
    {
        public SystemValidationPage()
        {
            InitializeComponent();
        }
    }
}
