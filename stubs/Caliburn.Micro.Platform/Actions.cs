// Stand-in for Caliburn.Micro (WPF part): Message.Attach, the action parser and the action that calls a view-model method
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TriggerAction = Microsoft.Xaml.Behaviors.TriggerAction;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;

namespace Caliburn.Micro;

public static class Message
{
    // Text such as "Save", "HideGrid($source.IsChecked)" or "[Event Click] = [Action Accept('1')]"; messages are separated by ';'.
    public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message),
        new PropertyMetadata(null, (d, e) =>
        {
            foreach (var t in (List<TriggerBase>)d.GetValue(TriggersProperty) ?? []) t.Detach();
            var triggers = Parser.Parse(d, e.NewValue as string).ToList();
            triggers.ForEach(t => t.Attach(d));
            d.SetValue(TriggersProperty, triggers);
            if (d is FrameworkElement fe) fe.Loaded += (_, _) => triggers.SelectMany(t => t.Actions).OfType<ActionMessage>().ToList().ForEach(a => a.Prepare(fe));
        }));

    private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("Triggers", typeof(List<TriggerBase>), typeof(Message));

    public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);
    public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);
}

public static class Parser
{
    // Makes the trigger for "[Event Name]", or for a button's Click when the text is null.
    public static Func<DependencyObject, string, TriggerBase> CreateTrigger = (target, triggerText) =>
        new EventTrigger(triggerText?.Replace("[", "").Replace("]", "").Replace("Event", "").Trim() ?? "Click");

    public static IEnumerable<TriggerBase> Parse(DependencyObject target, string text)
    {
        foreach (var message in (text ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var split = message.StartsWith('[') ? message.IndexOf("]", StringComparison.Ordinal) : -1;
            var eq = split < 0 ? -1 : message.IndexOf('=', split);
            var trigger = CreateTrigger(target, eq < 0 ? null : message[..eq].Trim());
            var action = (eq < 0 ? message : message[(eq + 1)..]).Trim().TrimStart('[').TrimEnd(']').Trim();
            if (action.StartsWith("Action ")) action = action[7..].Trim();
            var open = action.IndexOf('(');
            var args = open < 0 ? [] : action[(open + 1)..action.LastIndexOf(')')].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            trigger.Actions.Add(new ActionMessage(open < 0 ? action : action[..open].Trim(), args, null));
            yield return trigger;
        }
    }
}

internal class EventTrigger(string eventName) : TriggerBase
{
    private EventInfo evt;
    private Delegate handler;

    protected override void OnAttached()
    {
        evt = AssociatedObject.GetType().GetEvent(eventName);
        if (evt == null) return;
        handler = Delegate.CreateDelegate(evt.EventHandlerType!, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!);
        evt.AddEventHandler(AssociatedObject, handler);
    }

    protected override void OnDetaching() => evt?.RemoveEventHandler(AssociatedObject, handler);

    private void OnEvent(object sender, EventArgs e) => InvokeActions(e);
}

// Calls the named method on the given target, or else on the first DataContext up the tree that has it.
// A Can<Method> property on the target, if any, enables and disables the element.
public class ActionMessage(string methodName, string[] parameters, object target) : TriggerAction
{
    private object guarded;

    protected override void Invoke(object parameter)
    {
        var source = AssociatedObject as FrameworkElement;
        var t = Prepare(source);
        if (t == null || source is { IsEnabled: false }) return;
        var methods = t.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == methodName).ToList();
        var method = methods.FirstOrDefault(m => m.GetParameters().Length == parameters.Length) ?? methods.First();
        var args = method.GetParameters().Select((p, i) => Convert(i < parameters.Length ? Evaluate(parameters[i], source) : null, p.ParameterType)).ToArray();
        method.Invoke(t, args);
    }

    // Finds the target and binds the element's IsEnabled to its guard property once per target.
    internal object Prepare(FrameworkElement source)
    {
        var t = target ?? FindTarget(source);
        if (source == null || t == null || guarded == t) return t;
        guarded = t;
        if (t.GetType().GetProperty("Can" + methodName) != null)
            source.SetBinding(UIElement.IsEnabledProperty, new Binding("Can" + methodName) { Source = t, Mode = BindingMode.OneWay });
        return t;
    }

    private object FindTarget(DependencyObject d)
    {
        for (; d != null; d = (d is Visual ? VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d))
        {
            var dc = (d as FrameworkElement)?.DataContext;
            if (dc != null && dc.GetType().GetMethods().Any(m => m.Name == methodName)) return dc;
        }
        return null;
    }

    // $source or $dataContext, optionally followed by .Property.Path; otherwise a literal.
    private static object Evaluate(string text, FrameworkElement source)
    {
        if (text.Length > 1 && text[0] == '\'' && text[^1] == '\'') return text[1..^1];
        var parts = text.Split('.');
        object value = parts[0].ToLowerInvariant() switch
        {
            "$source" => source,
            "$datacontext" => source?.DataContext,
            _ => null,
        };
        if (value == null) return text;
        foreach (var p in parts.Skip(1)) value = value?.GetType().GetProperty(p)?.GetValue(value);
        return value;
    }

    private static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
        if (value is string s) return TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, s);
        return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }
}
