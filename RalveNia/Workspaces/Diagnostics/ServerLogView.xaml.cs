/*
 * Code-behind that only loads the server log view's XAML-defined components.
 */
using System.Windows.Controls;

namespace RalveNia.Workspaces.Diagnostics;

public partial class ServerLogView
{
    public ServerLogView()
    {
        InitializeComponent();
    }
}
