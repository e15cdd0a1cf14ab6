/*
 * Holds the data for one alignment copy-menu entry: a null target means the clipboard, Preferred
 * marks a same-head target and Self marks the source item.
 */
using RalveNia.Helpers;
using ScanSystemBuilder;
using System.Windows.Input;

namespace RalveNia.Workspaces.Alignment;

public class CopyMenuEntry
{
    public ICommand Command { get; }
    public string Header { get; }
    public AlignableItem? CommandParameter { get; }

    public bool Preferred { get; set; }

    public bool Self { get; set; }

    public CopyMenuEntry(ICommand command, string header, AlignableItem? commandParameter)
    {
        Command = command;
        Header = header;
        CommandParameter = commandParameter;
    }
}
