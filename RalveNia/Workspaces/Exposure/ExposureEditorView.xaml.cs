using System.Windows;
using System.Windows.Controls;
namespace RalveNia.Workspaces.Exposure;

/// <summary>
/// Interaction logic for ExposureEditorView.xaml
/// </summary>
public partial class ExposureEditorView : UserControl {
    public ExposureEditorView() {
        InitializeComponent();
    }
}
