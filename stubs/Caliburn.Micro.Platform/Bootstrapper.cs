// Stand-in for Caliburn.Micro (WPF part): the bootstrapper and the WPF platform provider
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro;

public abstract class BootstrapperBase
{
    private bool initialized;

    public void Initialize()
    {
        if (initialized) return;
        initialized = true;
        PlatformProvider.Current = new XamlPlatformProvider();
        Configure();
        IoC.GetInstance = GetInstance;
        IoC.GetAllInstances = GetAllInstances;
        IoC.BuildUp = BuildUp;
        if (Application.Current != null) Application.Current.Startup += OnStartup;
    }

    protected virtual void Configure() { }
    protected virtual void OnStartup(object sender, StartupEventArgs e) { }
    protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service)!;
    protected virtual IEnumerable<object> GetAllInstances(Type service) => [Activator.CreateInstance(service)!];
    protected virtual void BuildUp(object instance) { }

    protected void DisplayRootViewFor<TViewModel>()
    {
        var model = IoC.GetInstance(typeof(TViewModel), null);
        var window = WindowManager.CreateWindow(model, false, null, null);
        _ = ScreenExtensions.TryActivateAsync(model);
        window.Show();
    }
}

public class XamlPlatformProvider : IPlatformProvider
{
    private readonly Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

    public bool InDesignMode => false;
    public bool PropertyChangeNotificationsOnUIThread => true;
    public void BeginOnUIThread(Action action) => dispatcher.BeginInvoke(action);
    public Task OnUIThreadAsync(Func<Task> action) => dispatcher.InvokeAsync(action).Task.Unwrap();

    public void OnUIThread(Action action)
    {
        if (dispatcher.CheckAccess()) action();
        else dispatcher.Invoke(action);
    }

    public object GetFirstNonGeneratedView(object view) => view is Window w && View.IsGenerated(w) ? w.Content : view;

    private static readonly DependencyProperty AttachedOnceProperty = DependencyProperty.RegisterAttached("AttachedOnce", typeof(bool), typeof(XamlPlatformProvider));

    // Only a view's first attachment runs the handler; a cached view shown again does not.
    public void ExecuteOnFirstLoad(object view, Action<object> handler)
    {
        if (view is not FrameworkElement e || (bool)e.GetValue(AttachedOnceProperty)) return;
        e.SetValue(AttachedOnceProperty, true);
        if (e.IsLoaded) { handler(e); return; }
        RoutedEventHandler h = null;
        h = (_, _) => { e.Loaded -= h; handler(e); };
        e.Loaded += h;
    }

    public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
    {
        if (view is not FrameworkElement e) return;
        EventHandler h = null;
        h = (_, _) => { e.LayoutUpdated -= h; handler(e); };
        e.LayoutUpdated += h;
    }

    // A conducted screen is closed by its conductor; otherwise its window closes, with the dialog result if it is a dialog.
    public Func<CancellationToken, Task> GetViewCloseAction(object viewAware, ICollection<object> views, bool? dialogResult) => async ct =>
    {
        if (viewAware is IChild { Parent: IConductor conductor })
        {
            await conductor.CloseItemAsync(viewAware, ct);
            return;
        }
        foreach (var w in views.OfType<Window>())
        {
            if (dialogResult != null && WindowManager.Dialogs.Contains(w)) w.DialogResult = dialogResult;
            else w.Close();
            return;
        }
    };
}
