using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Workspaces.ExclusionMasks
{
	/// <summary>
	/// Interaction logic for ExclusionMaskEditorView.xaml
	/// </summary>
	public partial class ExclusionMaskEditorView : UserControl
	{
		public ExclusionMaskEditorView()
		{
			InitializeComponent();
		}
	}
}
