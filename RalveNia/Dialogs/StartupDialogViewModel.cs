using Caliburn.Micro;

namespace RalveNia.Dialogs;

/// <summary>
/// Asks at startup whether to open a scan system file or create a new one; closes true with Mode set.
/// </summary>
public class StartupDialogViewModel : Screen
{
    public enum StartupMode
    {
        None,
        OpenFromFile,
        CreateNew
    }

    public StartupMode Mode { get; private set; }

    public StartupDialogViewModel()
    {
        DisplayName = "RalveNia";
    }

    public void OpenFromFile() => Close(StartupMode.OpenFromFile);

    public void CreateNew() => Close(StartupMode.CreateNew);

    public void Cancel() => Close(StartupMode.None);

    private void Close(StartupMode mode)
    {
        Mode = mode;
        TryCloseAsync(mode != StartupMode.None);
    }
}
