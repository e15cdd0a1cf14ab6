/*
 * Supplies a fixed light palette: a white background, black text, gray border and grid, and blue
 * for the active annotation.
 */
using OxyPlot;
using RalveNia.Interfaces;

namespace RalveNia.Services;
public class PlotColorService : IPlotColorService {
    public OxyColor PlotBackgroundColor => OxyColors.White;
    public OxyColor PlotAreaBorderColor => OxyColors.DarkGray;
    public OxyColor LegendTextColor => OxyColors.Black;
    public OxyColor MajorGridLineColor => OxyColors.LightGray;
    /// <summary>
    /// An RGB 240 gray, lighter than LightGray, so minor grid lines look fainter than major ones.
    /// </summary>
    public OxyColor MinorGridLineColor => OxyColor.FromRgb(240, 240, 240);
    public OxyColor AxisTextColor => OxyColors.Black;
    public OxyColor ActiveAnnotationColor => OxyColors.DodgerBlue;
}
