// Stand-in for MvvmDialogs: a dialog service that opens WPF's own open and save file dialogs
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using MvvmDialogs.FrameworkDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;

namespace MvvmDialogs
{
    public interface IDialogService
    {
        bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings);
        bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings);
    }

    public class DialogService : IDialogService
    {
        public bool? ShowSaveFileDialog(INotifyPropertyChanged ownerViewModel, SaveFileDialogSettings settings) =>
            Show(new SaveFileDialog { OverwritePrompt = settings.OverwritePrompt }, settings);

        public bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings) =>
            Show(new OpenFileDialog(), settings);

        private static bool? Show(FileDialog dialog, FileDialogSettings settings)
        {
            dialog.Title = settings.Title;
            dialog.InitialDirectory = settings.InitialDirectory;
            dialog.Filter = settings.Filter;
            dialog.FileName = settings.FileName;
            dialog.CheckFileExists = settings.CheckFileExists;
            // ownerViewModel is ignored: the owner is the active window, else the main window,
            // whereas MvvmDialogs looks up the window registered for that view model.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            var result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            settings.FileName = dialog.FileName;
            return result;
        }
    }
}

namespace MvvmDialogs.FrameworkDialogs
{
    public abstract class FileDialogSettings
    {
        public string Title { get; set; } = string.Empty;
        public string InitialDirectory { get; set; } = string.Empty;
        public string Filter { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public bool CheckFileExists { get; set; } = true;
    }
}

namespace MvvmDialogs.FrameworkDialogs.OpenFile
{
    public class OpenFileDialogSettings : FileDialogSettings
    {
    }
}

namespace MvvmDialogs.FrameworkDialogs.SaveFile
{
    public class SaveFileDialogSettings : FileDialogSettings
    {
        public bool OverwritePrompt { get; set; } = true;
    }
}
