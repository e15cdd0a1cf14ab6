namespace RalveNia.Workspaces.Preview
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for PreviewView.xaml
  /// </summary>
  public partial class PreviewView : UserControl
  {
    public PreviewView()
    {
      InitializeComponent();
    }
  }
}
