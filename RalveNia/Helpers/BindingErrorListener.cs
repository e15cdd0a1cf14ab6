/*
 * Forwards WPF data binding error messages to a handler supplied by the caller, by registering
 * itself on the binding trace source.
 */
using System;
using System.Diagnostics;

namespace RalveNia.Helpers
{
  /// <summary>
  /// Catches binding errors raised by the WPF binding system.
  /// USAGE: In main window code behind...  new WpfExtensions.General.BindingErrorListener(msg => System.Windows.MessageBox.Show(msg));
  /// </summary>
  public class BindingErrorListener : TraceListener
  {
    private readonly Action<string> errorHandler;

    public BindingErrorListener(Action<string> errorHandler)
    {
      this.errorHandler = errorHandler;
      var traceSource = PresentationTraceSources.DataBindingSource;
      traceSource.Listeners.Add(this);
      // With the switch at Error, only error and critical binding messages are passed on.
      traceSource.Switch.Level = SourceLevels.Error;
    }

    public override void WriteLine(string message)
    {
      if (message != null) errorHandler?.Invoke(message);
    }

    /// <summary>
    /// This is left empty so that only whole lines written through WriteLine reach the handler.
    /// </summary>
    public override void Write(string message)
    {
    }

  }
}
