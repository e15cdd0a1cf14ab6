/*
 * Shows one item's membership in one phase column. IsInPhase compares the row item's Phase with
 * the column's PhaseNumber, and setting it moves the item into that phase or back to -1. Setting
 * Cell takes the row's PhaseableItem from the cell's DataContext and subscribes to it, so every
 * cell of the row refreshes whenever that item's phase changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace RalveNia.Workspaces.Phasing;

public partial class PhasingGridCell : System.Windows.Controls.UserControl, INotifyPropertyChanged {
    public static readonly System.Windows.DependencyProperty CellProperty
        = System.Windows.DependencyProperty.Register("Cell", typeof(System.Windows.Controls.DataGridCell), typeof(PhasingGridCell),
            new System.Windows.PropertyMetadata(null, OnCellSet));

    /// <summary>
    /// Reads the hosting cell's PhasingGridColumn, so Cell must be set before use. Because an item
    /// holds a single phase, setting true here takes it out of whatever phase it had, and the other
    /// cells in the row update through the item's notification.
    /// </summary>
    public bool IsInPhase {
        get {
            if (PhaseItem != null) {
                var column = Cell.Column as PhasingGridColumn;
                return PhaseItem.Phase == column.PhaseNumber;
            }
            else {
                return PhaseItem != null && PhaseItem.Phase == ((PhasingGridColumn) Cell.Column).PhaseNumber;
            }
        }
        set {
            if (value) {
                PhaseItem.Phase = ((PhasingGridColumn) Cell.Column).PhaseNumber;
            }
            else {
                PhaseItem.Phase = -1;
            }

            OnPropertyChanged(nameof(IsInPhase));
        }
    }

    public System.Windows.Controls.DataGridCell Cell {
        get => (System.Windows.Controls.DataGridCell) GetValue(CellProperty);
        set => SetValue(CellProperty, value);
    }

    private PhaseableItem? phaseItem;

    /// <summary>
    /// The previous item is unhooked before the new one is hooked, so a reused cell stops reacting
    /// to its old row.
    /// </summary>
    public PhaseableItem? PhaseItem {
        get => phaseItem;
        set {
            if (phaseItem != null) {
                phaseItem.PropertyChanged -= PhaseItemOnPropertyChanged;
            }
            phaseItem = value;
            if (phaseItem != null) {
                phaseItem.PropertyChanged += PhaseItemOnPropertyChanged;
            }
        }
    }

    private void PhaseItemOnPropertyChanged(object? sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(IsInPhase));

    private bool hasWarnings;

    public bool HasWarnings {
        get => hasWarnings;
        set {
            if (value == hasWarnings) return;
            hasWarnings = value;
            OnPropertyChanged();
        }
    }

    public PhasingGridCell() {
        InitializeComponent();
        // Bindings in the XAML resolve against this control's own properties.
        Root.DataContext = this;
    }

    private static void OnCellSet(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs args) {
        var phasingCell = (PhasingGridCell) d;
        if (args.NewValue is System.Windows.Controls.DataGridCell dgc) {
            phasingCell.PhaseItem = dgc.DataContext as PhaseableItem;

            phasingCell.OnPropertyChanged(nameof(IsInPhase));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
        PropertyChanged?.Invoke(this, new(propertyName));
    }
}
