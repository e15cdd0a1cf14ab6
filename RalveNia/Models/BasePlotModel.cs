/*
 * Provides a shared Cartesian plot base whose two linear axes, grid colors and legend are set up
 * once in the constructor from services resolved through the IoC container. It then listens to the
 * scan system manager. When a model is loaded, the axis labels gain the model's unit string and
 * both axes are reset to a span of 30 inches either side of zero, in those units. When the model
 * is cleared, the labels go back to plain numbers. Derived plots add their content through
 * CustomizePlot and share the zoom commands.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Events;
using RalveNia.Interfaces;
using NLog;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using ScanSystemBuilder;

namespace RalveNia.Models
{
  public abstract class BasePlotModel : OxyPlot.PlotModel
  {
    // config axes
    private LinearAxis columnAxis;
    private LinearAxis rowAxis;
    private readonly NLog.ILogger logger;

    public IItemColorService ColorService { get; }
    public IPlotColorService PlotColorService { get; }

    public ScanSystemManager Manager { get; }

    /// <summary>
    /// The services are resolved before SetupPlot because it reads the plot colors, and the axes
    /// must exist before the ModelLoaded handler below touches them.
    /// </summary>
    protected BasePlotModel()
    {
      this.logger = NLog.LogManager.GetCurrentClassLogger();
      this.logger.Debug("created new BasePlotModel");

      this.ColorService = IoC.Get<IItemColorService>();
      this.PlotColorService = IoC.Get<IPlotColorService>();

      this.Manager = IoC.Get<ScanSystemManager>();

      this.SetupPlot();

      this.Manager.ModelLoaded += (_, _) =>
      {
        if (this.Manager.Model != null)
        {
          this.columnAxis.LabelFormatter = q =>
          {
            return $"{q} {ScanSystemBuilder.UiStrings.UiString(this.Manager.Model.Units)}";
          };
          this.rowAxis.LabelFormatter = q =>
          {
            return $"{q} {ScanSystemBuilder.UiStrings.UiString(this.Manager.Model.Units)}";
          };

          // The span always equals 30 inches. In inches the axes run from -30 to 30; any other
          // unit is scaled by 25.4, giving -762 to 762.
          var convert = this.Manager.Model.Units == ScanSystemUnits.Inches ? 1.0 : 25.4;

          // Resetting first clears any zoom or pan, so the new Minimum and Maximum become the
          // visible range.
          this.ResetAllAxes();
          this.columnAxis.Minimum = -30 * convert;
          this.columnAxis.Maximum = 30 * convert;
          this.rowAxis.Minimum = -30 * convert;
          this.rowAxis.Maximum = 30 * convert;
        }
        else
        {
          this.columnAxis.LabelFormatter = null;
          this.rowAxis.LabelFormatter = null;
        }
      };
      // This is called from the base constructor, so an override runs before the derived class's
      // own constructor body.
      this.CustomizePlot();

    }

    public void ZoomIn()
    {
      // A factor of 2 halves the visible range of every axis, while ZoomOut's 0.5 doubles it.
      this.ZoomAllAxes(2);
      this.InvalidatePlot(true);
    }

    public void ZoomOut()
    {
      this.ZoomAllAxes(0.5);
      this.InvalidatePlot(true);
    }

    public virtual void ZoomFit()
    {
      // This returns each axis to its Minimum and Maximum, which the model handler keeps at the 30
      // inch span.
      this.ResetAllAxes();
      this.InvalidatePlot(true);
    }

    protected virtual void CustomizePlot()
    { }

    private void SetupPlot()
    {
      this.PlotType = PlotType.Cartesian;
      this.Background = this.PlotColorService.PlotBackgroundColor;
      this.PlotAreaBorderColor = this.PlotColorService.PlotAreaBorderColor;
      this.PlotAreaBorderThickness = new OxyThickness(1.0);

      // remove the canvas border white space
      this.PlotMargins = new OxyThickness(-8.0);

      // set up the legend
      this.Legends.Add(new Legend
      {
        LegendPosition = LegendPosition.BottomRight,
        LegendTextColor = this.PlotColorService.LegendTextColor,
        LegendBackground = OxyColors.Transparent,
        IsLegendVisible = false
      });
      // No Position is set, so this axis takes OxyPlot's default left position and is the vertical
      // one, while rowAxis sits at the bottom. PositionAtZeroCrossing draws both axis lines
      // through the origin.
      this.columnAxis = new LinearAxis
      {
        Minimum = -30.0,
        Maximum = 30,
        PositionAtZeroCrossing = true,
        AxislineStyle = LineStyle.Solid,
        AxislineColor = this.PlotColorService.MajorGridLineColor,
        AxislineThickness = 1.3,

        TickStyle = TickStyle.Crossing,
        TicklineColor = this.PlotColorService.MinorGridLineColor,

        MajorGridlineStyle = LineStyle.Solid,
        MinorGridlineStyle = LineStyle.Solid,
        MajorGridlineColor = this.PlotColorService.MajorGridLineColor,
        MinorGridlineColor = this.PlotColorService.MinorGridLineColor,

        IsZoomEnabled = true,
        TextColor = this.PlotColorService.AxisTextColor
      };
      this.Axes.Add(this.columnAxis);

      this.rowAxis = new LinearAxis
      {
        Minimum = -30.0,
        Maximum = 30,
        Position = AxisPosition.Bottom,
        PositionAtZeroCrossing = true,
        AxislineStyle = LineStyle.Solid,
        AxislineColor = this.PlotColorService.MajorGridLineColor,
        AxislineThickness = 1.3,

        TickStyle = TickStyle.Crossing,
        TicklineColor = this.PlotColorService.MinorGridLineColor,

        MajorGridlineStyle = LineStyle.Solid,
        MinorGridlineStyle = LineStyle.Solid,
        MajorGridlineColor = this.PlotColorService.MajorGridLineColor,
        MinorGridlineColor = this.PlotColorService.MinorGridLineColor,

        IsZoomEnabled = true,
        TextColor = this.PlotColorService.AxisTextColor
      };
      this.Axes.Add(this.rowAxis);

    }
  }
}
