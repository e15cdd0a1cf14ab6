/*
 * Presents the current auto-alignment result (shift, roll, fit error, iterations and cable
 * orientation) as formatted strings, and copies it to another alignable item or to the clipboard.
 * Every alignator property change refreshes all bindings. Each model load resets the unit suffix
 * and the decimal formats. Each change of selected item rebuilds the copy menu, whose commands
 * either publish the result through the event aggregator or write it to the clipboard.
 */
using System.Windows;
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.AutoAlign;
using RalveNia.Helpers;
using RalveNia.Models;
using ScanSystemBuilder;
using System.Windows.Media;
using NLog;
using ToastNotifications.Messages;
using static System.Net.Mime.MediaTypeNames;

namespace RalveNia.Workspaces.Alignment;

public class ResultsOverlayViewModel : Screen
{
    private readonly IEventAggregator eventAggregator;
    private readonly ILogger logger;
    public ScanSystemManager Manager { get; }
    public AutoAlign.AutoAlign Alignator { get; }
    public ErrorLimitChecker LimitChecker { get; }

    public string LinearUnitString { get; private set; } = "";
    public string AngularUnitString { get; private set; } = "°";
    /// <summary>
    /// These defaults apply until the first model load; after that the load handler picks them by
    /// units.
    /// </summary>
    private string shiftFormat = "{0:F2}";
    private string errorFormat = "{0:F3}";
    public string ShiftX => string.Format(shiftFormat, Alignator.X);
    public string ShiftY => string.Format(shiftFormat, Alignator.Y);
    /// <summary>
    /// Roll always uses two decimals, whatever the linear units.
    /// </summary>
    public string Roll => $"{Alignator.Roll:F2}";

    public string Iterations
    {
        get
        {
            // Zero or negative counts show an empty string rather than "Iterations: 0".
            if (Alignator.Iterations <= 0) return "";
            return $"Iterations: {Alignator.Iterations}";
        }
    }

    public string Orientation
    {
        get
        {
            if (!Alignator.CableIsDownstream) return "Cable is Upstream";
            return "Cable is Downstream";
        }
    }

    public SolidColorBrush? ErrorStringColor 
    {
        get
        {
            if (!HasValidError) return null;
            return LimitChecker.AlignmentQualityToColor(Alignator.Error);
        }
    }

    /// <summary>
    /// Example in inches: an error of 0.0254 formats as "0.025" followed by the unit string; a NaN
    /// error shows "---" plus the unit string.
    /// </summary>
    public string CurrentFitErrorString => (HasValidError ? string.Format(errorFormat, Alignator.Error) : "---") + LinearUnitString;

    private AlignableItem selectedItem;
    public ResultsOverlayViewModel(IEventAggregator eventAggregator, ScanSystemManager manager, AutoAlign.AutoAlign alignator, ErrorLimitChecker limitChecker, ILogger logger)
    {
        this.eventAggregator = eventAggregator;
        this.logger = logger;
        this.Manager = manager;
        this.Alignator = alignator;
        // Refresh raises change notification for every property, so all the derived strings above
        // follow the alignator.
        this.Alignator.PropertyChanged += (_, _) => Refresh();
        this.LimitChecker = limitChecker;
        this.Manager.ModelLoaded += (_, _) =>
        {
            LinearUnitString = Manager.Model is not null ? UiStrings.UiString(Manager.Model.Units) : "";
            // Inches get one more decimal than millimetres for both shift and error; with no
            // model, the millimetre formats apply.
            shiftFormat = Manager.Model is not null ?
                Manager.Model.Units == ScanSystemUnits.INCHES ? "{0:F2}" : "{0:F1}" :
                "{0:F1}";
            errorFormat = Manager.Model is not null
                ? Manager.Model.Units == ScanSystemUnits.INCHES ? "{0:F3}" : "{0:F2}"
                : "{0:F2}";
            Refresh();
        };
    }

    /// <summary>
    /// Any parameter that is not an AlignableItem, such as the Clipboard entry's null, takes the
    /// else branch.
    /// </summary>
    private async void CopyAlignmentTo(object o)
    {
        if (o is AlignableItem ai)
        {
            logger.Debug($"Copying alignment from Head {SelectedItem.Head.Id}, Camera:{SelectedItem.Camera}," +
                         $"Laser:{SelectedItem.Laser} to {ai.Title}");
            // The JSON pairs the target's head id, camera and laser with this result's X, Y and
            // roll; cable orientation goes only into the clipboard text.
            await eventAggregator.PublishOnUIThreadAsync(
                new AlignmentExchangeFormat(ai.Head.Id, ai.Camera, ai.Laser, Alignator.X, Alignator.Y,
                    Alignator.Roll).ToJson());
        }
        else
        {
            // Example: X 1.25, Y -0.5, roll 0.1 and cable upstream give
            // "1.25000,-0.50000,0.1000,CableIsUpstream" in a culture with a period separator.
            Clipboard.SetText($"{Alignator.X:F5},{Alignator.Y:F5},{Alignator.Roll:F4},{(Alignator.CableIsDownstream ? "CableIsDownstream" : "CableIsUpstream")}");
        }
    }

    public IObservableCollection<CopyMenuEntry> CopyMenuEntries { get; } = new BindableCollection<CopyMenuEntry>();


    public AlignableItem SelectedItem
    {
        get { return selectedItem; }
        set
        {
            // Reselecting the same item skips the notification and the menu rebuild.
            if (Equals(value, selectedItem)) return;
            selectedItem = value;
            NotifyOfPropertyChange(() => SelectedItem);
            UpdateCopyMenu();
        }
    }

    private void UpdateCopyMenu()
    {
        // The menu is cleared first, so with no selection or no model it stays empty, without even
        // the Clipboard entry.
        CopyMenuEntries.Clear();
        if (SelectedItem is null || Manager.Model is null) return;
        foreach (var ai in Manager.Model.AlignableItems)
        {
            if (ai == SelectedItem)
            {
                CopyMenuEntries.Add(new CopyMenuEntry(command: new RelayCommand(CopyAlignmentTo),
                    header: $"{ai.Title} - self",
                    commandParameter: ai)
                {
                       Preferred = false,
                       Self = true,
                });
            }
            else
            {
                // Targets that share the selected item's head are marked Preferred.
                var sameHead = ai.Head == SelectedItem.Head;
                CopyMenuEntries.Add(new CopyMenuEntry(command: new RelayCommand(CopyAlignmentTo),
                    header: ai.Title,
                    commandParameter: ai)
                {
                    Preferred = sameHead,
                    Self = false
                });
            }
        }

        // The Clipboard entry always comes last and passes null, which sends CopyAlignmentTo to
        // its clipboard branch.
        CopyMenuEntries.Add(new CopyMenuEntry(command: new RelayCommand(CopyAlignmentTo),
            header: "Clipboard",
            commandParameter: null));
    }


    /// <summary>
    /// NaN marks a missing fit error; the error string and its colour both check this first.
    /// </summary>
    public bool HasValidError => !double.IsNaN(Alignator.Error);
}
