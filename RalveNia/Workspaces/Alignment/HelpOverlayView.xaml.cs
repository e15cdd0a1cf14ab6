using System.Windows.Controls;

namespace RalveNia.Workspaces.Alignment;

/// <summary>
/// Interaction logic for HelpOverlayView.xaml
/// </summary>
public partial class HelpOverlayView : UserControl
{
    public HelpOverlayView()
    {
        InitializeComponent();
    }
}
