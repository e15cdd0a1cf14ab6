/*
 * Code-behind for the scan system editor view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace RalveNia.Workspaces.ScanSystem;

public partial class ScanSystemEditorView : UserControl
{
    public ScanSystemEditorView()
    {
        InitializeComponent();
    }
}
