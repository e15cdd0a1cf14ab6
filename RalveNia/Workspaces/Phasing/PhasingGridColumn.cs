/*
 * A DataGrid template column for one phase that raises change notifications for its phase number,
 * which RemovePhase renumbers, its Duration, which RecalculatePhaseDurations sets, and a warning
 * flag, so its templates can bind to them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
namespace RalveNia.Workspaces.Phasing;

public class PhasingGridColumn : DataGridTemplateColumn, INotifyPropertyChanged {
    private bool hasWarning;

    private int phaseNumber;

    public int PhaseNumber {
        get => phaseNumber;
        set {
            if (value == phaseNumber) return;
            phaseNumber = value;
            OnPropertyChanged();
        }
    }

    public bool HasWarning {
        get => hasWarning;
        set {
            if (value == hasWarning) return;
            hasWarning = value;
            OnPropertyChanged();
        }
    }

    private uint duration;

    public uint Duration {
        get => duration;
        set {
            if (value == duration) return;
            duration = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Duration and HasWarning are set to their defaults, so those setters raise nothing;
    /// PhaseNumber raises a notification only when it is non-zero.
    /// </summary>
    public PhasingGridColumn(int phaseNumber) {
        PhaseNumber = phaseNumber;
        Duration = 0;
        HasWarning = false;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
