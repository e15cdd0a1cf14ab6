// Stand-in for Microsoft.Xaml.Behaviors: triggers that run their actions on an element
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class TriggerAction : DependencyObject
{
    public DependencyObject AssociatedObject { get; internal set; }
    protected internal abstract void Invoke(object parameter);
}

public abstract class TriggerBase : DependencyObject
{
    public DependencyObject AssociatedObject { get; private set; }
    public List<TriggerAction> Actions { get; } = new();

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        // Actions get the element only here, so one added after Attach keeps a null
        // AssociatedObject, unlike the library's action collection.
        foreach (var a in Actions) a.AssociatedObject = dependencyObject;
        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached() { }
    protected virtual void OnDetaching() { }

    protected void InvokeActions(object parameter)
    {
        foreach (var a in Actions) a.Invoke(parameter);
    }
}

public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
{
    protected new T AssociatedObject => (T)base.AssociatedObject;
}
