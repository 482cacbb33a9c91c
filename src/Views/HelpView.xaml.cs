/*
 * Builds its layout from XAML through InitializeComponent and is excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace EmbeddedUI.Views;

[ExcludeFromCodeCoverage]
public partial class HelpView : UserControl
{
    public HelpView()
    {
        InitializeComponent();
    }
}
