/*
 * Code-behind for the alignment editor view that only loads its XAML-defined components.
 */
using Caliburn.Micro;
using System.Windows.Controls;
using WPF.JoshSmith.ServiceProviders.UI;

namespace RalveNia.Workspaces.Alignment
{
    public partial class AlignmentEditorView
    {
        public AlignmentEditorView()
        {
            InitializeComponent();
        }
    }
}
