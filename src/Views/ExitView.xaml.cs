/*
 * WPF user control code-behind; the constructor only loads the XAML-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace EmbeddedUI.Views;

[ExcludeFromCodeCoverage]
public partial class ExitView : UserControl
{
    public ExitView()
    {
        InitializeComponent();
    }
}
