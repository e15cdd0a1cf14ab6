using System.ComponentModel;
using ScanSystemBuilder;
namespace RalveNia.Workspaces.Phasing;

/// <summary>
/// The phase an alignable item is given in the editor until Save copies it back; -1 means none.
/// </summary>
public class PhaseableItem : INotifyPropertyChanged {
    private int phase;

    public AlignableItem Item { get; }

    public GridGroupHelper Group => Item.Group;

    public int Phase {
        get => phase;
        set {
            if (value == phase) return;
            phase = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Phase)));
        }
    }

    public PhaseableItem(AlignableItem item) {
        Item = item;
        phase = item.Phase;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
