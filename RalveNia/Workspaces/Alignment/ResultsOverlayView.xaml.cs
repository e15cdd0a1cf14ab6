/*
 * Code-behind for the results overlay that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace RalveNia.Workspaces.Alignment;

public partial class ResultsOverlayView : UserControl
{
    public ResultsOverlayView()
    {
        InitializeComponent();
    }
}
