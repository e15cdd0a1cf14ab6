/*
 * Draws the active item's profile as a cross-marker scatter series over the fixture's annotations,
 * which sit below it. Its mouse handlers turn left-button drags into offset deltas and
 * right-button drags into roll deltas about the press point, both in data coordinates. They raise
 * these as OffsetChanged and RollChanged for the editor to apply. When MouseActive is false or
 * Ctrl is held, presses are left unhandled so OxyPlot's own controller acts on them.
 */
using JoeScan.Pinchot;
using RalveNia.AutoAlign;
using RalveNia.Helpers;
using RalveNia.Models;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using ScanSystemBuilder;
using Path = System.IO.Path;

namespace RalveNia.Workspaces.Alignment;

/// <summary>
/// Implementation of an OxyPlot PlotModel for the Alignment Editor
/// </summary>
public class AlignmentPlotModel : BasePlotModel
{
    public AlignmentPlotModel() { }

    /// <summary>
    /// Set by the editor only while an item is active; when false, mouse events pass through to
    /// OxyPlot.
    /// </summary>
    public bool MouseActive { get; set; }
    
    public void ShowFixture(AlignmentFixture fixture)
    {
        // All annotations are removed, so only the given fixture is shown; a null fixture leaves
        // none.
        Annotations.Clear();

        if (fixture != null)
        {
            var annotations = fixture.ToAnnotation(PlotColorService.ActiveAnnotationColor);
            foreach (var item in annotations)
            {
                //Move the line to the background
                item.Layer = AnnotationLayer.BelowSeries;

                Annotations.Add(item);
            }
        }

        // false: only annotations changed, so series data needs no update.
        InvalidatePlot(false);
    }

    public void Clear()
    {
        ShowProfile(null);
    }

    /// <summary>
    /// Replaces all points; null leaves the series empty, which is how Clear works.
    /// </summary>
    public void ShowProfile(IEnumerable<Point2D> pts)
    {
        activeSeries.Points.Clear();

        if (pts is not null)
            activeSeries.Points.AddRange(pts.Select(p => new ScatterPoint(p.X, p.Y)));

        // true makes OxyPlot update the changed series data.
        InvalidatePlot(true);
    }

    /// <summary>
    /// Set a different alignment active
    /// </summary>
    /// <param name="item">alignment to display</param>
    public void SetActiveSeries(AlignableItem item)
    {
        //Note: this was made to use BindingDoubleBuffer but we get a weird error about "Collection was modified"
        if (item is not null)
        {
            // Only the title and colour change; the points stay until the next ShowProfile.
            activeSeries.Title = item.Title;
            activeSeries.MarkerFill = ColorService.GetItemOxyColor(item);
            activeSeries.MarkerStroke = activeSeries.MarkerFill;
        }

        InvalidatePlot(false);
    }

    protected override void CustomizePlot()
    {
        MouseDown += (sender, args) => HandleMouseDown(args);
        MouseMove += (sender, args) => HandleMouseMove(args);
        MouseUp += (sender, args) => HandleMouseUp(args);

        // The single series that every display and mouse method works on.
        activeSeries = new ScatterSeries
        {
            MarkerType = MarkerType.Cross,
            MarkerSize = 2,
        };

        Series.Add(activeSeries);
    }

    /// <summary>
    /// With more than two points, setting Maximum and Minimum to NaN lets the axes autoscale to the
    /// data on the second reset; with fewer, the axes keep their Minimum and Maximum settings.
    /// </summary>
    public override void ZoomFit()
    {
        ResetAllAxes();

        //this does not handle dragging scenarios well at the moment, so default to internal calculations only if we need to
        if (activeSeries.Points.Count > 2)
        {
            foreach (var item in Axes)
            {
                item.Maximum = item.Minimum = double.NaN;
            }
        }

        ResetAllAxes();
        InvalidatePlot(true);
    }

    private void HandleMouseUp(OxyMouseEventArgs args)
    {
        // The button is cleared before the checks so a drag always ends on release, even when the
        // event is passed on.
        pressedButton = OxyMouseButton.None;
        if (!MouseActive)
        {
            args.Handled = false;
            return;
        }

        if (KeyboardHelpers.IsCtrlDown())
        {
            args.Handled = false;
            return;
        }

        InvalidatePlot(false);
        args.Handled = true;
    }

    private void HandleMouseMove(OxyMouseEventArgs args)
    {
        if (!MouseActive)
        {
            args.Handled = false;
            return;
        }

        if (KeyboardHelpers.IsCtrlDown())
        {
            args.Handled = false;
            return;
        }

        if (activeSeries is null)
        {
            args.Handled = true;
            return;
        }

        // Converts the pointer to data coordinates so the emitted deltas use the same units as the
        // profile.
        var current = activeSeries.InverseTransform(args.Position);

        //dragging the circle around
        if (pressedButton == OxyMouseButton.Left)
        {
            // Deltas are taken from the previous move, not from the press. Example: a press at (0,
            // 0) followed by moves to (1, 2) and then (3, 2) raises offsets (1, 2) and then (2,
            // 0).
            var xDiff = current.X - lastMousePosition.X;
            var yDiff = current.Y - lastMousePosition.Y;
            OnOffsetChanged(new OffsetChangedEventArgs(xDiff, yDiff));
            lastMousePosition = current;
        }

        //rotating the pointed item around
        else if (pressedButton == OxyMouseButton.Right)
        {
            // Angles are measured around the press point. Example: with the press at (0, 0), last
            // at (1, 0) and current at (0, 1), diff is π/2 − 0 = π/2 radians.
            var currentDx = current.X - firstMousePosition.X;
            var currentAngle = Math.Atan2(current.Y - firstMousePosition.Y, currentDx);

            var lastDx = lastMousePosition.X - firstMousePosition.X;
            var lastAngle = Math.Atan2(lastMousePosition.Y - firstMousePosition.Y, lastDx);

            // On the first move the last position equals the press point, where the angle is
            // undefined, so the roll delta is 0.
            var diff = lastMousePosition.Equals(firstMousePosition) ? 0 : currentAngle - lastAngle;

            var offsetX = firstMousePosition.X;
            var offsetY = firstMousePosition.Y;

            lastMousePosition = current;

            OnRollChanged(new RollChangedEventArgs(diff, offsetX, offsetY));
        }
    }

    /// <summary>
    /// Movement since the previous mouse move, in data units.
    /// </summary>
    public class OffsetChangedEventArgs : EventArgs
    {
        public double X { get; }
        public double Y { get; }

        public OffsetChangedEventArgs(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Roll is an angle delta in radians; X and Y give the pivot, which is the press point.
    /// </summary>
    public class RollChangedEventArgs : EventArgs
    {
        public double Roll { get; }
        public double X { get; }
        public double Y { get; }

        public RollChangedEventArgs(double roll, double x, double y)
        {
            Roll = roll;
            X = x;
            Y = y;
        }
    }

    private OxyMouseButton pressedButton = OxyMouseButton.None;
    private ScatterSeries activeSeries;
    /// <summary>
    /// Both are in data coordinates and set on press; firstMousePosition is the rotation pivot and
    /// lastMousePosition advances with each move.
    /// </summary>
    private DataPoint lastMousePosition;
    private DataPoint firstMousePosition;

    public event EventHandler<OffsetChangedEventArgs> OffsetChanged;
    public event EventHandler<RollChangedEventArgs> RollChanged;

    /// <summary>
    /// Only left and right presses start a drag, and other buttons are left unhandled. Marking
    /// those two handled keeps OxyPlot's controller from acting on the same press.
    /// </summary>
    private void HandleMouseDown(OxyMouseDownEventArgs args)
    {
        if (!MouseActive)
        {
            args.Handled = false;
            return;
        }

        //disable rotate and dragging if ctrl is pressed. Let OxyPlot handle this.
        if (KeyboardHelpers.IsCtrlDown())
        {
            args.Handled = false;
            return;
        }

        // Handled without any action when there is no series to map coordinates.
        if (activeSeries is null)
        {
            args.Handled = true;
            return;
        }

        //handle left or right mouse button separately
        if (args.ChangedButton is OxyMouseButton.Left or OxyMouseButton.Right)
        {
            firstMousePosition = activeSeries.InverseTransform(args.Position);
            lastMousePosition = firstMousePosition;
            pressedButton = args.ChangedButton;
            args.Handled = true;
        }
    }

    protected virtual void OnOffsetChanged(OffsetChangedEventArgs e)
    {
        OffsetChanged?.Invoke(this, e);
    }

    protected virtual void OnRollChanged(RollChangedEventArgs e)
    {
        RollChanged?.Invoke(this, e);
    }
}
