/*
 * Names the plot colors (background, border, legend, grid lines, axis text and active annotation)
 * so that every plot can share one palette.
 */
using OxyPlot;

namespace RalveNia.Interfaces
{
    public interface IPlotColorService
    {
        OxyColor PlotBackgroundColor { get; }
        OxyColor PlotAreaBorderColor { get; }
        OxyColor LegendTextColor { get; }
        OxyColor MajorGridLineColor { get; }
        OxyColor MinorGridLineColor { get; }
        OxyColor AxisTextColor { get; }
        OxyColor ActiveAnnotationColor { get; }
    }
}
