/*
 * Code-behind that focuses the editor and its FirstFocus element whenever the control's visibility
 * changes while it is visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Workspaces.Window;

public partial class RectEditorView : UserControl
{
    public RectEditorView()
    {
        InitializeComponent();
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (Visibility == Visibility.Visible)
        {
            Focus();
            FirstFocus.Focus();
        }
    }
}
