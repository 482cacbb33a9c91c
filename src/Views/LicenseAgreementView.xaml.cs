/*
 * Constructs the control from its XAML via InitializeComponent; coverage tools skip this class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace EmbeddedUI.Views;

[ExcludeFromCodeCoverage]
public partial class LicenseAgreementView : UserControl
{
    public LicenseAgreementView()
    {
        InitializeComponent();
    }
}
