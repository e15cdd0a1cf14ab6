/*
 * Serves the about dialog: it shows the assembly version, sets the window title, and Close ends
 * the dialog with a true result.
 */
using Caliburn.Micro;
using JoeScan.Tooling;

namespace RalveNia.Dialogs;

public class AboutDialogViewModel : Screen
{
    public string Version => AssemblyVersionHelper.Version;

    public AboutDialogViewModel()
    {
        DisplayName = "About RalveNia";
    }

    public void Close() => TryCloseAsync(true);
}
