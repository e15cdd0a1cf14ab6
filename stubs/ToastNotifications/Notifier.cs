// Stand-in for ToastNotifications: a notifier that shows each message in a small window by the bottom-left corner of the main window
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }
        public Dispatcher Dispatcher { get; set; }
        public DisplayOptions DisplayOptions { get; } = new();
    }

    public class Notifier
    {
        private readonly NotifierConfiguration cfg = new();
        private readonly List<Window> open = new();

        public Notifier(Action<NotifierConfiguration> configureAction) => configureAction(cfg);

        internal void Show(string message, Color color) => (cfg.Dispatcher ?? Application.Current.Dispatcher).Invoke(() =>
        {
            var w = new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, ShowActivated = false,
                Topmost = cfg.DisplayOptions.TopMost, Width = cfg.DisplayOptions.Width, SizeToContent = SizeToContent.Height,
                Background = new SolidColorBrush(color),
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10), Foreground = Brushes.White },
            };
            w.MouseLeftButtonUp += (_, _) => w.Close();
            w.Closed += (_, _) => { open.Remove(w); Arrange(); };
            open.Add(w);
            w.Show();
            var lifetime = cfg.LifetimeSupervisor;
            if (lifetime != null)
            {
                var timer = new DispatcherTimer { Interval = lifetime.NotificationLifetime };
                timer.Tick += (_, _) => { timer.Stop(); w.Close(); };
                timer.Start();
                if (open.Count > lifetime.MaximumNotificationCount.Count) open[0].Close();
            }
            Arrange();
        });

        private void Arrange()
        {
            var offset = 0.0;
            for (var i = open.Count - 1; i >= 0; i--)
            {
                // Toasts are repositioned only when one opens or closes, not when the parent
                // window moves or resizes as in the library.
                var p = cfg.PositionProvider.GetPosition(open[i].ActualHeight, offset);
                open[i].Left = p.X;
                open[i].Top = p.Y;
                offset += open[i].ActualHeight + 5;
            }
        }
    }
}

namespace ToastNotifications.Core
{
    public class DisplayOptions
    {
        public bool TopMost { get; set; }
        public double Width { get; set; } = 250;
    }
}

namespace ToastNotifications.Position
{
    public enum Corner { BottomLeft }

    public class WindowPositionProvider
    {
        private readonly Window parentWindow;
        private readonly double offsetX, offsetY;

        /// <summary>
        /// corner is ignored, so toasts always stack up from the bottom-left, unlike the library,
        /// which places them by the corner given.
        /// </summary>
        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY) =>
            (this.parentWindow, this.offsetX, this.offsetY) = (parentWindow, offsetX, offsetY);

        // The window is read when a toast is shown, so a main window that did not yet exist when this was made is used.
        internal Point GetPosition(double height, double stackOffset)
        {
            var w = parentWindow ?? Application.Current?.MainWindow;
            var r = w != null && w.WindowState != WindowState.Minimized ? new Rect(w.Left, w.Top, w.ActualWidth, w.ActualHeight) : SystemParameters.WorkArea;
            if (w is { WindowState: WindowState.Maximized }) r = SystemParameters.WorkArea;
            return new Point(r.Left + offsetX, r.Bottom - offsetY - height - stackOffset);
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        internal int Count { get; private init; }
        public static MaximumNotificationCount FromCount(int count) => new() { Count = count };
    }

    public class TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
    {
        internal TimeSpan NotificationLifetime => notificationLifetime;
        internal MaximumNotificationCount MaximumNotificationCount => maximumNotificationCount;
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowSuccess(this Notifier notifier, string message) => notifier.Show(message, Colors.ForestGreen);
        public static void ShowWarning(this Notifier notifier, string message) => notifier.Show(message, Colors.DarkOrange);
        public static void ShowError(this Notifier notifier, string message) => notifier.Show(message, Colors.Firebrick);
        public static void ShowInformation(this Notifier notifier, string message) => notifier.Show(message, Colors.SteelBlue);
    }
}
