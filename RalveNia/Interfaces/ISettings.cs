/*
 * Settings kept per user: the shell window state, the alignment workspace settings, and the last
 * folders of two file browsers.
 */
using System.Windows;

namespace RalveNia.Interfaces
{
    public interface ISettings
    {
        WindowState ShellWindowState { get; set; }
        IAlignmentWorkspaceSettings AlignmentWorkspaceSettings { get; }
        string? ScanSystemFileBrowserLastFolder { get; set; }
        string? ServerLogFileBrowserLastFolder { get; set; }
    }
}
