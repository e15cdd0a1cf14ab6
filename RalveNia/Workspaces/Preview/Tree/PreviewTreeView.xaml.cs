namespace RalveNia.Workspaces.Preview.Tree
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for PreviewTreeView.xaml
  /// </summary>
  public partial class PreviewTreeView : UserControl
  {
    public PreviewTreeView()
    {
      InitializeComponent();
    }
  }
}
