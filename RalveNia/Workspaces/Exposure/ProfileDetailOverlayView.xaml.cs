/*
 * Code-behind for the profile overlay view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Workspaces.Exposure;

public partial class ProfileDetailOverlayView : UserControl
{
    public ProfileDetailOverlayView()
    {
        InitializeComponent();
    }
}
