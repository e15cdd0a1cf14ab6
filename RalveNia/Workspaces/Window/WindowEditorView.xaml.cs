/*
 * Code-behind that only loads the XAML-defined view.
 */
using System.Windows.Controls;

namespace RalveNia.Workspaces.Window;

public partial class WindowEditorView : UserControl
{
    public WindowEditorView()
    {
        InitializeComponent();
    }
}
