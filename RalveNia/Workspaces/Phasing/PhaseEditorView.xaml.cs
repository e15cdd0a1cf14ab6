using System.Windows;
using System.Windows.Controls;
namespace RalveNia.Workspaces.Phasing;

/// <summary>
/// Interaction logic for PhaseEditorView.xaml
/// </summary>
public partial class PhaseEditorView : UserControl {
    public PhaseEditorView() {
        InitializeComponent();
    }

    // The header's button passes its column header; the toolbar button passes none (the last phase).
    private void RemovePhaseClick(object sender, RoutedEventArgs e) {
        ((PhaseEditorViewModel) DataContext).RemovePhase(((FrameworkElement) sender).Tag);
    }
}
