// Stand-in for MahApps.Metro: a content control that shows its content without a transition
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls;

public class TransitioningContentControl : ContentControl
{
}
