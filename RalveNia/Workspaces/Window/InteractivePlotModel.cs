/*
 * An OxyPlot model that shows one scanner profile as a scatter series and lets the user draw and
 * reshape a polygon over it. The Mode property sends mouse-down, move and up events to the create
 * or edit handlers. In create mode, left clicks grow a dashed polyline whose tail follows the
 * cursor, and a right click turns it into the finished polygon. In edit mode, a vertex within 10
 * pixels is dragged and the polygon is rebuilt on release. Each time the finished polygon is
 * replaced or cleared, WindowPolygonChanged is raised; SetPoints and GetPoints convert it to and
 * from Point2D lists.
 */
using JoeScan.Pinchot;
using RalveNia.Events;
using RalveNia.Geometry;
using RalveNia.Interfaces;
using RalveNia.Models;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DataPoint = OxyPlot.DataPoint;
using MouseButton = System.Windows.Input.MouseButton;
using OxyMouseButton = OxyPlot.OxyMouseButton;
using OxyMouseEventArgs = OxyPlot.OxyMouseEventArgs;
using PolygonAnnotation = OxyPlot.Annotations.PolygonAnnotation;
using PolylineAnnotation = OxyPlot.Annotations.PolylineAnnotation;
using RectangleAnnotation = OxyPlot.Annotations.RectangleAnnotation;

namespace RalveNia.Workspaces.Window
{
    public class InteractivePlotModel : PlotModel
    {
        #region Private members

        /// <summary>
        /// Placed at the bottom by the constructor, so it carries the horizontal data values.
        /// </summary>
        private readonly LinearAxis rowAxis;
        private readonly LinearAxis columnAxis;
        /// <summary>
        /// Holds the profile points, and also converts between screen pixels and data coordinates
        /// for every mouse handler.
        /// </summary>
        private readonly ScatterSeries activeSeries;
        /// <summary>
        /// Data position where a vertex drag began; drags are applied as offsets from it.
        /// </summary>
        private DataPoint initialPos;
        /// <summary>
        /// Polyline being drawn in create mode, or null when no drawing is under way; its last
        /// point tracks the cursor.
        /// </summary>
        private PolylineAnnotation currentPolylineAnnotation;
        /// <summary>
        /// Null means there is no polygon; HasValidPolygon and GetPoints depend on this.
        /// </summary>
        private PolygonAnnotation finishedPolygonAnnotation;
        private PolygonEditorMouseMode mode;
        /// <summary>
        /// Index into the finished polygon's points of the vertex being dragged, or -1 when no drag
        /// is active.
        /// </summary>
        private int editingVertexIndex;
        private DataPoint initialVertexPos;
        private ScanWindowDto activeWindow;
        private bool hideGrid;
        #endregion

        #region Public properties

        public ScanSystemManager Manager { get; }

        public IItemColorService ColorService { get; }
        public IPlotColorService PlotColorService { get; }
        public event EventHandler WindowPolygonChanged;
        public event EventHandler MouseModeChanged;

        public ScanWindowDto ActiveWindow
        {
            get => activeWindow;
            set
            {
                activeWindow = value;
            }
        }

        /// <summary>
        /// Hides or shows every axis in Axes together; InvalidatePlot(true) is needed so the axes
        /// are updated before the redraw.
        /// </summary>
        public bool HideGrid
        {
            get => hideGrid;
            set
            {
                hideGrid = value;

                foreach (var axis in Axes)
                {
                    axis.IsAxisVisible = !value;
                }

                InvalidatePlot(true);
            }
        }

        public PolygonEditorMouseMode Mode
        {
            get => mode;
            set
            {
                // The early return means assigning the current mode again neither cancels a drag
                // nor clears the polygon.
                if (mode == value)
                    return;

                mode = value;

                Mouse.OverrideCursor = mode == PolygonEditorMouseMode.CreatePolygonMode ? Cursors.Cross : null;
                
                // Cancels any vertex drag so a later edit session does not resume the old vertex.
                editingVertexIndex = -1;
                if (mode == PolygonEditorMouseMode.CreatePolygonMode)
                    SetPoints(null);

                OnMouseModeChanged();
            }
        }

        public bool MustBeConvex { get; set; }

        public OxyColor TemporaryLineColor { get; set; }

        public OxyColor FinishedPolygonColor { get; set; }

        public bool HasValidPolygon => finishedPolygonAnnotation != null;

        #endregion

        #region Methods

        /// <summary>
        /// Null or empty input clears the polygon; otherwise the points are copied into a new
        /// annotation, passing through the convex hull when MustBeConvex is set.
        /// </summary>
        public void SetPoints(IEnumerable<Point2D> pts)
        {
            if (pts != null && pts.Any())
            {
                CreateAndShowPolygon(pts.Select(q => new DataPoint(q.X, q.Y)));
            }
            else
            {
                SetFinishedPolygonAnnotation(null);
            }
        }

        /// <summary>
        /// Returns fresh Point2D copies, so callers cannot move the displayed vertices through the
        /// result.
        /// </summary>
        public IEnumerable<Point2D> GetPoints()
        {
            if (HasValidPolygon)
                return finishedPolygonAnnotation.Points.Select(p => new Point2D(p.X, p.Y));

            return new List<Point2D>(); // Return empty list
        }

        /// <summary>
        /// A null profile just empties the series; the full invalidate lets the axes take the new
        /// data into account.
        /// </summary>
        public void ShowProfile(IProfile profile)
        {
            activeSeries.Points.Clear();

            if (profile != null)
            {
                activeSeries.Points.AddRange(profile.GetValidXYPoints().Select(p => new ScatterPoint(p.X, p.Y)));
            }

            InvalidatePlot(true);
        }

        /// <summary>
        /// The item's colour is applied to the series and to polygons and polylines created later;
        /// annotations already shown keep their old colours. A null item changes nothing but still
        /// triggers a redraw.
        /// </summary>
        public void SetActiveSeries(AlignableItem item)
        {
            if (item != null)
            {
                activeSeries.Title = item.Title;
                activeSeries.MarkerFill = ColorService.GetItemOxyColor(item);
                activeSeries.MarkerStroke = activeSeries.MarkerFill;
                FinishedPolygonColor = activeSeries.MarkerFill;
                TemporaryLineColor = activeSeries.MarkerFill;
            }

            InvalidatePlot(false);
        }

        #endregion

        #region Polygon code

        /// <summary>
        /// Raises WindowPolygonChanged even when clearing, including when no polygon existed.
        /// </summary>
        private void SetFinishedPolygonAnnotation(PolygonAnnotation pa)
        {
            if (finishedPolygonAnnotation != null && Annotations.Contains(finishedPolygonAnnotation))
                Annotations.Remove(finishedPolygonAnnotation);

            if (pa != null)
                Annotations.Add(pa);

            finishedPolygonAnnotation = pa;

            OnWindowPolygonChanged();

            InvalidatePlot(false);
        }

        /// <summary>
        /// Any exception while copying the points or computing the hull leaves no polygon instead
        /// of a partial one. Finishing a polygon always ends create mode.
        /// </summary>
        private void CreateAndShowPolygon(IEnumerable<DataPoint> points)
        {
            var pa = new PolygonAnnotation
            {
                LineStyle = LineStyle.Dash,
                StrokeThickness = 1.0,
                Fill = OxyColors.Transparent,
                Stroke = FinishedPolygonColor
            };

            try
            {
                pa.Points.AddRange(MustBeConvex ? Convexitize(points) : points);
                SetFinishedPolygonAnnotation(pa);
            }
            catch (Exception)
            {
                SetFinishedPolygonAnnotation(null);
            }

            if (Mode == PolygonEditorMouseMode.CreatePolygonMode)
                Mode = PolygonEditorMouseMode.ViewPolygonMode;
        }

        /// <summary>
        /// Materialises the points once before handing them to the hull computation.
        /// </summary>
        private static IEnumerable<DataPoint> Convexitize(IEnumerable<DataPoint> polyPoints)
        {
            var pts = polyPoints.ToList();
            return ConvexHull.GetConvexHull(pts);
        }
        #endregion

        public InteractivePlotModel(ScanSystemManager manager, IItemColorService colorService, IPlotColorService plotColorService)
        {
            Manager = manager;
            ColorService = colorService;
            PlotColorService = plotColorService;

            TemporaryLineColor = PlotColorService.ActiveAnnotationColor;
            FinishedPolygonColor = PlotColorService.ActiveAnnotationColor;

            // When a model loads, axis labels gain its unit string and the view is reset to a span
            // of plus or minus 30 inches. Any unit other than inches uses a scale of 25.4, so the
            // span becomes -762 to 762.
            Manager.ModelLoaded += (_, _) =>
            {
                if (Manager.Model != null)
                {
                    columnAxis.LabelFormatter = x => $"{x} {Manager.Model.Units.UiString()}";
                    rowAxis.LabelFormatter = y => $"{y} {Manager.Model.Units.UiString()}";

                    // Set initial bounds of the plot decorations to -30 to 30 inches

                    var scale = Manager.Model.Units == ScanSystemUnits.Inches ? 1.0 : 25.4;

                    // Clears any zoom or pan first, so the new Minimum and Maximum values define
                    // the visible range.
                    ResetAllAxes();
                    columnAxis.Minimum = (-30) * scale;
                    columnAxis.Maximum = (30) * scale;
                    rowAxis.Minimum = (-30) * scale;
                    rowAxis.Maximum = (30) * scale;
                }
            };

            PlotType = PlotType.Cartesian;
            PlotAreaBorderThickness = new OxyThickness(0);
            
            Background = PlotColorService.PlotBackgroundColor;
            PlotAreaBorderColor = PlotColorService.PlotAreaBorderColor;
            PlotMargins = new OxyThickness(-10);
            
            Legends.Add(new Legend
            {
                LegendPosition = LegendPosition.BottomRight,
                LegendBackground = OxyColors.Transparent,
                IsLegendVisible = false
            });

            // No Position is set, so this axis uses the default left side; PositionAtZeroCrossing
            // draws it through the origin.
            columnAxis = new LinearAxis()
            {
                Minimum = -30,
                Maximum = 30,
                PositionAtZeroCrossing = true,
                AxislineStyle = LineStyle.Solid,
                AxislineColor = PlotColorService.MajorGridLineColor,
                AxislineThickness = 1.3,
                TickStyle = TickStyle.Crossing,
                TicklineColor = PlotColorService.MinorGridLineColor,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = PlotColorService.MajorGridLineColor,
                MinorGridlineColor = PlotColorService.MinorGridLineColor,
                IsZoomEnabled = true,
                TextColor = PlotColorService.AxisTextColor,
            };

            Axes.Add(columnAxis);

            rowAxis = new LinearAxis()
            {
                Minimum = -30,
                Maximum = 30,
                Position = AxisPosition.Bottom,
                PositionAtZeroCrossing = true,
                AxislineStyle = LineStyle.Solid,
                AxislineColor = PlotColorService.MajorGridLineColor,
                AxislineThickness = 1.3,
                TickStyle = TickStyle.Crossing,
                TicklineColor = PlotColorService.MinorGridLineColor,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = PlotColorService.MajorGridLineColor,
                MinorGridlineColor = PlotColorService.MinorGridLineColor,
                IsZoomEnabled = true,
                TextColor = PlotColorService.AxisTextColor,
            };

            Axes.Add(rowAxis);

            activeSeries = new ScatterSeries
            {
                MarkerType = MarkerType.Cross,
                MarkerSize = 2.0,
            };
            Series.Add(activeSeries);

            Mode = PolygonEditorMouseMode.ViewPolygonMode;

            TitleColor = PlotColorService.AxisTextColor;
            TitleHorizontalAlignment = OxyPlot.TitleHorizontalAlignment.CenteredWithinPlotArea;
        }

        /// <summary>
        /// Base handling is not called, so a mouse-down in view mode does nothing here.
        /// </summary>
        public override void HandleMouseDown(object sender, OxyMouseDownEventArgs e)
        {
            switch (Mode)
            {
                case PolygonEditorMouseMode.EditPolygonMode:
                    HandleMouseDownEdit(e);
                    break;
                case PolygonEditorMouseMode.CreatePolygonMode:
                    HandleMouseDownCreate(e);
                    break;
            }
        }

        public override void HandleMouseMove(object sender, OxyMouseEventArgs e)
        {
            switch (Mode)
            {
                case PolygonEditorMouseMode.EditPolygonMode:
                    HandleMouseMoveEdit(e);
                    break;
                case PolygonEditorMouseMode.CreatePolygonMode:
                    HandleMouseMoveCreate(e);
                    break;
            }
        }

        /// <summary>
        /// Only edit mode reacts to button release; create mode acts on presses alone.
        /// </summary>
        public override void HandleMouseUp(object sender, OxyMouseEventArgs e)
        {
            switch (Mode)
            {
                case PolygonEditorMouseMode.EditPolygonMode:
                    HandleMouseUpEdit(e);
                    break;
            }
        }
        #region Mouse handlers

        /// <summary>
        /// The point passed by the cursor before a click stays as the committed vertex, and the
        /// clicked point becomes the new tail. For example, clicking A, B and C with moves in
        /// between gives [A, B, C, tail]; a right click takes n = 4 &gt; 3 and keeps [A, B, C].
        /// </summary>
        private void HandleMouseDownCreate(OxyMouseDownEventArgs e)
        {
            var p0 = activeSeries.InverseTransform(e.Position);

            // If left clicked, add a node to the line or start a new line
            if (e.ChangedButton == OxyMouseButton.Left)
            {
                if (currentPolylineAnnotation == null)
                {
                    currentPolylineAnnotation = new PolylineAnnotation
                    {
                        LineStyle = LineStyle.Dash,
                        StrokeThickness = 1.0,
                        Color = TemporaryLineColor
                    };
                    currentPolylineAnnotation.Points.Add(p0);
                    Annotations.Add(currentPolylineAnnotation);

                    // Remove previous polygon
                    SetFinishedPolygonAnnotation(null);
                }
                else
                {
                    currentPolylineAnnotation.Points.Add(p0);
                }
            }
            // If right click, close the current polyline
            else if (e.ChangedButton == OxyMouseButton.Right)
            {
                if (currentPolylineAnnotation == null)
                    return;

                int n = currentPolylineAnnotation.Points.Count;
                // At least three committed vertices plus the tail are needed. With fewer, the
                // drawing is discarded and create mode stays active.
                if (n > 3)
                {
                    //Accept the polygon
                    SetFinishedPolygonAnnotation(null);

                    CreateAndShowPolygon(currentPolylineAnnotation.Points.GetRange(0, n - 1));
                }

                Annotations.Remove(currentPolylineAnnotation);
                currentPolylineAnnotation = null;
            }
        }

        /// <summary>
        /// The first move after a click appends the tail (count 1 becomes 2); later moves replace
        /// it, so the segment follows the cursor.
        /// </summary>
        private void HandleMouseMoveCreate(OxyMouseEventArgs e)
        {
            var p = activeSeries.InverseTransform(e.Position);
            if (currentPolylineAnnotation != null)
            {
                if (currentPolylineAnnotation.Points.Count > 1)
                    currentPolylineAnnotation.Points.RemoveAt(currentPolylineAnnotation.Points.Count - 1);

                currentPolylineAnnotation.Points.Add(p);
            }

            InvalidatePlot(false);
        }

        /// <summary>
        /// Distances are measured in screen pixels by transforming each vertex. The nearest vertex
        /// is grabbed only if it lies within 10 pixels, and on equal distances the earlier index
        /// wins. For example, vertices 6 px and 14 px away select the first; 12 px and 15 px select
        /// none.
        /// </summary>
        private void HandleMouseDownEdit(OxyMouseDownEventArgs e)
        {
            if (finishedPolygonAnnotation == null)
                return;

            var p0 = activeSeries.InverseTransform(e.Position);

            // Find the closest point
            int jMin = -1;
            double minDistance = Double.MaxValue;
            for (int j = 0; j < finishedPolygonAnnotation.Points.Count; j++)
            {
                var p = activeSeries.Transform(finishedPolygonAnnotation.Points[j]);
                var d = e.Position.DistanceTo(p);
                if (d < minDistance)
                {
                    minDistance = d;
                    jMin = j;
                }
            }

            if (minDistance > 10)
                editingVertexIndex = -1;
            else
            {
                initialPos = p0;
                editingVertexIndex = jMin;
                initialVertexPos = finishedPolygonAnnotation.Points[jMin];
            }
        }

        /// <summary>
        /// Moves the vertex by the cursor's offset from where the drag began, not to the cursor
        /// itself, so it does not jump. Example: grabbing at (1, 1) a vertex at (1.2, 0.9) and
        /// moving to (3, 2) places it at (3.2, 1.9).
        /// </summary>
        private void HandleMouseMoveEdit(OxyMouseEventArgs e)
        {
            if (finishedPolygonAnnotation == null || editingVertexIndex < 0)
                return;

            if (Mouse.OverrideCursor != Cursors.Hand)
                Mouse.OverrideCursor = Cursors.Hand;

            var pt = activeSeries.InverseTransform(e.Position);

            double xDiff = initialPos.X - pt.X;
            double yDiff = initialPos.Y - pt.Y;

            finishedPolygonAnnotation.Points[editingVertexIndex] = new DataPoint(initialVertexPos.X - xDiff, initialVertexPos.Y - yDiff);
            InvalidatePlot(false);
        }

        /// <summary>
        /// Runs on any release in edit mode, even without a grabbed vertex. The polygon is rebuilt
        /// from its current points, which reapplies the convex hull and raises
        /// WindowPolygonChanged.
        /// </summary>
        private void HandleMouseUpEdit(OxyMouseEventArgs e)
        {
            if (finishedPolygonAnnotation == null)
                return;

            editingVertexIndex = -1;
            
            CreateAndShowPolygon(finishedPolygonAnnotation.Points);

            Mouse.OverrideCursor = null;
        }

        #endregion

        #region Zoom

        public void ZoomIn()
        {
            // A factor of 2 halves the visible range on each axis; ZoomOut's 0.5 doubles it.
            ZoomAllAxes(2.0);
            InvalidatePlot(true);
        }

        public void ZoomOut()
        {
            ZoomAllAxes(0.5);
            InvalidatePlot(true);
        }

        /// <summary>
        /// Returns the axes to their Minimum and Maximum, which are the unit-scaled ±30 bounds once
        /// a model has loaded.
        /// </summary>
        public void ZoomFit()
        {
            ResetAllAxes();
            InvalidatePlot(true);
        }
        #endregion

        protected virtual void OnWindowPolygonChanged()
        {
            WindowPolygonChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnMouseModeChanged()
        {
            MouseModeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
