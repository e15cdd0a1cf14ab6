using AdonisUI.ViewModels;

namespace RalveNia.Controls;

/// <summary>
/// View model for the plot tools view.
/// </summary>
public class PlotToolsViewModel : PropertyChangedBase
{
    /// <summary>
    /// Simple constructor
    /// </summary>
    public PlotToolsViewModel()
    {

    }
}
