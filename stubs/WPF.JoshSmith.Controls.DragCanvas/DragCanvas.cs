// Stand-in for WPF.JoshSmith.Controls.DragCanvas: a canvas for overlay elements (they stay where they are placed)
using System.Windows.Controls;

namespace WPF.JoshSmith.Controls
{
    public class DragCanvas : Canvas
    {
        public bool AllowDragOutOfView { get; set; }
    }
}

namespace WPF.JoshSmith.ServiceProviders.UI
{
    // Holds the namespace that AlignmentEditorView.xaml.cs imports; nothing in it is used.
    internal static class NamespaceHolder
    {
    }
}
