/*
 * Code-behind for the plot tools control; the constructor only loads its markup and adds no
 * behaviour.
 */
using System.Windows.Controls;

namespace RalveNia.Controls;

/// <summary>
/// Interaction logic for PlotToolsView.xaml
/// </summary>
public partial class PlotToolsView : UserControl
{
    /// <summary>
    /// Simple constructor
    /// </summary>
    public PlotToolsView()
    {
        InitializeComponent();
    }
}
