/*
 * Code-behind for the message box window; it only loads the window's XAML content.
 */
namespace EmbeddedUI.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    [ExcludeFromCodeCoverage]
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
