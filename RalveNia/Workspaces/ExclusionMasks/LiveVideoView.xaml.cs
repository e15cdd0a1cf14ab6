/*
 * Code-behind for the live camera view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace RalveNia.Workspaces.ExclusionMasks
{
    public partial class LiveVideoView : UserControl
    {
        public LiveVideoView()
        {
            InitializeComponent();
        }
    }
}
