/*
 * Code-behind for the main window that lets the user move the window by pressing the left mouse
 * button on it.
 */
namespace EmbeddedUI.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;

    [ExcludeFromCodeCoverage]
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnMouseLeftButtonDown(
            object sender,
            MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this handler guarantees.
            DragMove();
        }
    }
}
