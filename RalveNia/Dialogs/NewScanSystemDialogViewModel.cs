/*
 * Gathers a name, units and a starting fixture for a new scan system. Ok requires a non-blank name
 * and a chosen fixture, and both setters re-notify CanOk.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.AutoAlign;
using RalveNia.Models;

namespace RalveNia.Dialogs;

/// <summary>
/// Name, units and default fixture of a new scan system; closes true on Ok.
/// </summary>
public class NewScanSystemDialogViewModel : Screen
{
    private string scanSystemName = "";
    private AlignmentFixture? selectedFixture;

    /// <summary>
    /// Only these two units are offered, and Inches is preselected.
    /// </summary>
    public ScanSystemUnits[] Units { get; } = { ScanSystemUnits.Inches, ScanSystemUnits.MILLIMETERS };

    public ScanSystemUnits SelectedUnit { get; set; } = ScanSystemUnits.Inches;

    public IObservableCollection<AlignmentFixture> Fixtures { get; }

    public string ScanSystemName
    {
        get => scanSystemName;
        set
        {
            scanSystemName = value;
            NotifyOfPropertyChange(() => ScanSystemName);
            NotifyOfPropertyChange(() => CanOk);
        }
    }

    public AlignmentFixture? SelectedFixture
    {
        get => selectedFixture;
        set
        {
            selectedFixture = value;
            NotifyOfPropertyChange(() => SelectedFixture);
            NotifyOfPropertyChange(() => CanOk);
        }
    }

    public NewScanSystemDialogViewModel(FixtureManager fixtureManager)
    {
        DisplayName = "New ScanSystem";
        // The list shows the fixture manager's own collection, so changes to that collection
        // appear in it.
        Fixtures = fixtureManager.Fixtures;
        // Preselects the first fixture, or none when the list is empty; with none, Ok stays
        // disabled.
        selectedFixture = Fixtures.FirstOrDefault();
    }

    public bool CanOk => !string.IsNullOrWhiteSpace(ScanSystemName) && SelectedFixture != null;

    public void Ok() => TryCloseAsync(true);

    public void Cancel() => TryCloseAsync(false);
}
