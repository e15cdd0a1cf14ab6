// Stand-in for Caliburn.Micro (WPF part): view location by name, x:Name conventions and the View.Model attached property
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro;

public static class View
{
    private static readonly DependencyProperty IsGeneratedProperty = DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(View));
    internal static bool IsGenerated(DependencyObject d) => (bool)d.GetValue(IsGeneratedProperty);
    internal static void SetIsGenerated(DependencyObject d) => d.SetValue(IsGeneratedProperty, true);

    // The element's content becomes the view located for the model, bound to it.
    public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View),
        new PropertyMetadata(null, (d, e) =>
        {
            if (d is not ContentControl host) return;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }
            var view = ViewLocator.LocateForModel(e.NewValue, host, null);
            host.Content = view;
            ViewModelBinder.Bind(e.NewValue, view, null);
        }));

    internal static DataTemplate DefaultTemplate
    {
        get
        {
            var f = new FrameworkElementFactory(typeof(ContentControl));
            f.SetBinding(ModelProperty, new Binding());
            f.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            f.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
            return new DataTemplate { VisualTree = f };
        }
    }
}

public static class ViewLocator
{
    // Name.Space.FooViewModel -> Name.Space.FooView in the model's assembly; a view cached by the model is reused.
    public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
    {
        if (model is IViewAware aware && aware.GetView(context) is UIElement cached and not Window)
        {
            if (cached is FrameworkElement { Parent: ContentControl old }) old.Content = null;
            return cached;
        }
        var type = model.GetType();
        var viewType = type.FullName!.EndsWith("ViewModel") ? type.Assembly.GetType(type.FullName[..^5]) : null;
        return viewType != null ? (UIElement)Activator.CreateInstance(viewType)! : new TextBlock { Text = $"Cannot find view for {type}." };
    }
}

public static class ViewModelBinder
{
    private static readonly DependencyProperty AppliedProperty = DependencyProperty.RegisterAttached("Applied", typeof(bool), typeof(ViewModelBinder));

    public static void Bind(object model, DependencyObject view, object context)
    {
        if (view is FrameworkElement fe)
        {
            fe.DataContext = model;
            if (!(bool)fe.GetValue(AppliedProperty))
            {
                fe.SetValue(AppliedProperty, true);
                foreach (var e in NamedElements(fe).ToList()) ApplyConvention(model, e);
            }
        }
        if (model is IViewAware aware) aware.AttachView(view, context);
    }

    private static IEnumerable<FrameworkElement> NamedElements(DependencyObject root)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            if (child.GetValue(AppliedProperty) is true) continue;
            if (child is FrameworkElement { Name.Length: > 0 } fe) yield return fe;
            foreach (var e in NamedElements(child)) yield return e;
        }
    }

    private static void ApplyConvention(object model, FrameworkElement e)
    {
        var type = model.GetType();
        var path = e.Name;
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == path && !m.IsSpecialName);
        if (method != null && e is ButtonBase)
        {
            var trigger = Parser.CreateTrigger(e, null);
            var action = new ActionMessage(method.Name, [], model);
            trigger.Actions.Add(action);
            trigger.Attach(e);
            action.Prepare(e);
            return;
        }
        var prop = type.GetProperty(path);
        if (prop == null) return;
        switch (e)
        {
            case ToggleButton:
                SetBinding(e, ToggleButton.IsCheckedProperty, path, prop);
                break;
            case ItemsControl items:
                SetBinding(e, ItemsControl.ItemsSourceProperty, path, prop);
                var itemType = prop.PropertyType.IsGenericType ? prop.PropertyType.GetGenericArguments()[0] : typeof(object);
                var plain = itemType.IsValueType || itemType == typeof(string) || e is DataGrid || items.ItemTemplate != null || items.ItemTemplateSelector != null || !string.IsNullOrEmpty(items.DisplayMemberPath);
                if (e is TabControl tabs)
                {
                    if (!plain) tabs.DisplayMemberPath = nameof(IHaveDisplayName.DisplayName);
                    tabs.ContentTemplate ??= View.DefaultTemplate;
                }
                else if (!plain)
                {
                    items.ItemTemplate = View.DefaultTemplate;
                }
                if (e is Selector)
                {
                    var singular = path.EndsWith("ies") ? path[..^3] + "y" : path.TrimEnd('s');
                    var selected = new[] { "Active", "Selected", "Current" }.Select(p => type.GetProperty(p + singular)).FirstOrDefault(p => p != null);
                    if (selected != null) SetBinding(e, Selector.SelectedItemProperty, selected.Name, selected);
                }
                break;
            case ContentControl:
                SetBinding(e, View.ModelProperty, path, prop);
                break;
        }
    }

    // Leaves a property that the XAML already sets; read-only model properties bind one way.
    private static void SetBinding(FrameworkElement e, DependencyProperty dp, string path, PropertyInfo prop)
    {
        if (e.ReadLocalValue(dp) != DependencyProperty.UnsetValue) return;
        var writable = prop.CanWrite && prop.SetMethod!.IsPublic;
        e.SetBinding(dp, new Binding(path) { Mode = writable ? BindingMode.Default : BindingMode.OneWay });
    }
}
