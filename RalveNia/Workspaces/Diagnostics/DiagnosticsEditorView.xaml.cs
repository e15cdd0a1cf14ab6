/*
 * Code-behind for the diagnostics workspace view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace RalveNia.Workspaces.Diagnostics
{
    public partial class DiagnosticsEditorView : UserControl
    {
        public DiagnosticsEditorView()
        {
            InitializeComponent();
        }
    }
}
