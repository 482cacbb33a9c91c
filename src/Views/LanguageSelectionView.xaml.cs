/*
 * WPF UserControl code-behind whose only work is loading the markup through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace EmbeddedUI.Views;

[ExcludeFromCodeCoverage]
public partial class LanguageSelectionView : UserControl
{
    public LanguageSelectionView()
    {
        InitializeComponent();
    }
}
