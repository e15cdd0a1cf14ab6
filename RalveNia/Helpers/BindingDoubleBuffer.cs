/*
 * Keeps a committed Value apart from an editable UIValue that the view binds to, so an edit can be
 * confirmed into Value or cancelled back to it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveNia.Helpers
{
  public class BindingDoubleBuffer<T> : INotifyPropertyChanged
  {
    public BindingDoubleBuffer()
    { }

    public BindingDoubleBuffer(T value)
    {
      Assign(value);
    }

    private T _UIValue;
    public T UIValue
    {
      get
      {
        return _UIValue;
      }
      // Setting UIValue from the view raises UIValueChanged but no PropertyChanged, and leaves
      // Value untouched until ConfirmUIChange is called.
      set
      {
        _UIValue = value;
        if (UIValueChanged != null)
          UIValueChanged(value);
      }
    }

    private T _Value;
    public T Value
    {
      get
      {
        return _Value;
      }
      private set
      {
        _Value = value;

        if (ValueChanged != null)
          ValueChanged(value);

      }
    }

    public event Action<T> UIValueChanged;

    public event Action<T> ValueChanged;

    /// <summary>
    /// Sets both copies at once. It raises ValueChanged and a UIValue property change, but not
    /// UIValueChanged.
    /// </summary>
    public void Assign(T value)
    {
      Value = value;
      _UIValue = value;
      OnPropertyChanged("UIValue");
    }

    public void ConfirmUIChange()
    {
      Value = UIValue;
    }

    /// <summary>
    /// Reverts the edit and tells the binding to refresh UIValue.
    /// </summary>
    public void CancelUIChange()
    {
      _UIValue = Value;
      OnPropertyChanged("UIValue");
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
