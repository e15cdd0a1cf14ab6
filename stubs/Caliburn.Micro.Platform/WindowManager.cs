// Stand-in for Caliburn.Micro (WPF part): shows view models in windows and dialogs
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro;

public interface IWindowManager
{
    Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
}

public class WindowManager : IWindowManager
{
    internal static readonly HashSet<Window> Dialogs = new();

    public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = CreateWindow(rootModel, true, context, settings);
        await ScreenExtensions.TryActivateAsync(rootModel);
        return window.ShowDialog();
    }

    // Settings are window property names and values. A closing window asks an IGuardClose model first; a closed one deactivates it.
    internal static Window CreateWindow(object model, bool isDialog, object context, IDictionary<string, object> settings)
    {
        var view = ViewLocator.LocateForModel(model, null, context);
        var window = view as Window;
        if (window == null)
        {
            window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            View.SetIsGenerated(window);
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        if (model is IHaveDisplayName && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Source = model, Mode = BindingMode.OneWay });
        ViewModelBinder.Bind(model, window, context);
        foreach (var s in settings ?? new Dictionary<string, object>())
            window.GetType().GetProperty(s.Key)?.SetValue(window, s.Value);
        if (isDialog) Dialogs.Add(window);
        var closing = false;
        window.Closing += async (_, e) =>
        {
            if (closing || e.Cancel || model is not IGuardClose guard) return;
            var result = isDialog ? window.DialogResult : null;
            e.Cancel = true;
            await Task.Yield();
            if (!await guard.CanCloseAsync()) return;
            closing = true;
            if (result != null && window.DialogResult != result) window.DialogResult = result;
            else window.Close();
        };
        window.Closed += async (_, _) =>
        {
            Dialogs.Remove(window);
            await ScreenExtensions.TryDeactivateAsync(model, true);
        };
        return window;
    }
}
