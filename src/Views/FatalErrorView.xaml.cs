/*
 * WPF code-behind with no logic; InitializeComponent builds the control from XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace EmbeddedUI.Views;

[ExcludeFromCodeCoverage]
public partial class FatalErrorView : UserControl
{
    public FatalErrorView()
    {
        InitializeComponent();
    }
}
