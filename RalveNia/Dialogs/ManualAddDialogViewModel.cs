/*
 * Collects a product type and a free-text list of serial numbers for heads added by hand. Ok is
 * enabled only when a type is chosen and at least one valid serial parses from the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using JoeScan.Pinchot;

namespace RalveNia.Dialogs;

/// <summary>
/// Product type and serial numbers (separated by commas, spaces or new lines) of heads to add by
/// hand; closes true on Ok.
/// </summary>
public class ManualAddDialogViewModel : Screen
{
    private string serialNumbers = "";
    private ProductType? selectedScanHeadModel;

    /// <summary>
    /// Distinct removes the repeats that enum names sharing one value would produce.
    /// </summary>
    public IEnumerable<ProductType> ScanHeadModels { get; } =
        Enum.GetValues<ProductType>().Where(q => q != ProductType.UNKNOWN).Distinct();

    public ProductType? SelectedScanHeadModel
    {
        get => selectedScanHeadModel;
        set
        {
            selectedScanHeadModel = value;
            NotifyOfPropertyChange(() => SelectedScanHeadModel);
            NotifyOfPropertyChange(() => CanOk);
        }
    }

    public string SerialNumbers
    {
        get => serialNumbers;
        set
        {
            serialNumbers = value;
            NotifyOfPropertyChange(() => SerialNumbers);
            NotifyOfPropertyChange(() => CanOk);
        }
    }

    /// <summary>
    /// Also splits on semicolons and tabs. Tokens that fail to parse, or parse to 0, are dropped,
    /// and repeats collapse. For example, "101, 102 abc 101\n0" yields 101 and 102.
    /// </summary>
    public IEnumerable<uint> SerialNumberList =>
        SerialNumbers.Split(new[] { ',', ';', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(q => uint.TryParse(q, out var serial) ? serial : 0)
            .Where(q => q != 0)
            .Distinct();

    public ManualAddDialogViewModel()
    {
        DisplayName = "Add ScanHeads";
    }

    /// <summary>
    /// Reparses the serial text on every evaluation.
    /// </summary>
    public bool CanOk => SelectedScanHeadModel != null && SerialNumberList.Any();

    public void Ok() => TryCloseAsync(true);

    public void Cancel() => TryCloseAsync(false);
}
