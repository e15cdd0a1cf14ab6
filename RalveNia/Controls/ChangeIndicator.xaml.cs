/*
 * Code-behind for a user control with no content of its own; the constructor only loads its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Controls;

/// <summary>
/// Interaction logic for ChangeIndicator.xaml
/// </summary>
public partial class ChangeIndicator : UserControl
{
    /// <summary>
    /// The change indicator constructor
    /// </summary>
    public ChangeIndicator()
    {
        InitializeComponent();
    }
}
