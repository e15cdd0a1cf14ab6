/*
 * Exposes one Data dependency property on a Freezable, so an instance placed in resources can pick
 * up the data context and let elements outside the visual tree bind to it.
 */
using System.Windows;

namespace RalveNia.Helpers
{
  /// <summary>
  /// A class to enable binding to non visual framework elements https://stackoverflow.com/a/46355512/3675552
  /// </summary>
  public class BindingProxy : Freezable
  {
    /// <summary>
    /// Freezable requires this override to create new instances when it is cloned.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new BindingProxy();
    }

    public object Data
    {
      get { return GetValue(DataProperty); }
      set { SetValue(DataProperty, value); }
    }

    // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
  }
}
