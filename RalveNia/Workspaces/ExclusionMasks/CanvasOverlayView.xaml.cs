using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Workspaces.ExclusionMasks
{
	/// <summary>
	/// Interaction logic for CanvasOverlayView.xaml
	/// </summary>
	public partial class CanvasOverlayView : UserControl
	{
		public CanvasOverlayView()
		{
			InitializeComponent();
		}
	}
}
