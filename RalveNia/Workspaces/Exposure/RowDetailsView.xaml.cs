using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Workspaces.Exposure
{
	/// <summary>
	/// Interaction logic for RowDetailsView.xaml
	/// </summary>
	public partial class RowDetailsView : UserControl
	{
		public RowDetailsView()
		{
			InitializeComponent();
		}
	}
}
