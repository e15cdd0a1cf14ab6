/*
 * An OxyPlot PlotModel subtype that adds no members of its own.
 */
using OxyPlot;

namespace RalveNia.Workspaces.Preview
{
    public class LiveDataPlotModel : PlotModel
    {
    }
}
