/*
 * Lets the user draw, select and delete rectangular masks on a WPF canvas, and reads or replaces
 * them as MaskRect values. OnViewAttached must run first: it takes the view's DrawingSurface and
 * hatch brush and hooks the three canvas mouse handlers. Drawing in modes other than None and
 * Select goes mouse down (create a 10x10 rectangle), mouse move (resize from the anchor point),
 * then mouse up (drop it if tiny, otherwise raise MasksEdited). In Select mode, clicking a shape
 * toggles its stroke thickness, and that thickness is the only selection flag that the Has...
 * properties and DeleteSelected read.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Services;
using NLog;
using ScanSystemBuilder.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RalveNia.Workspaces.ExclusionMasks
{
	public class CanvasOverlayViewModel : Screen
	{
		public event EventHandler MasksEdited;
		/// <summary>
		/// Yellow outline that ShapeOnMouseDown puts on a shape when it is selected or unselected.
		/// </summary>
		private readonly SolidColorBrush strokeBrush = new SolidColorBrush
		{
			Color = Color.FromRgb(255, 214, 0)
		};
		private readonly ILogger logger;
		private MouseMode mode;
		private Canvas canvas;
		/// <summary>
		/// Rectangle being drawn, with initialPoint as the fixed drag anchor; both are cleared on
		/// mouse up.
		/// </summary>
		private object editingItem;
		private Point? initialPoint;
		private VisualBrush shapeBrush;

		public CanvasOverlayViewModel(ILogger logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Reads canvas, so it throws until OnViewAttached has set it.
		/// </summary>
		public bool HasMaskRects => canvas.Children.Count > 0;

		/// <summary>
		/// Selected shapes have StrokeThickness 2, because ShapeOnMouseDown only toggles between 0
		/// and 2.
		/// </summary>
		public bool HasSelectedMaskRects => canvas.Children
			.OfType<Rectangle>()
			.Any(r => r.StrokeThickness > 1);

		public MouseMode Mode
		{
			get => mode;
			set
			{
				if (value == mode)
				{
					return;
				}

				logger.Debug($"Mouse mode changed from {mode} to {value}");
				mode = value;
				NotifyOfPropertyChange(() => Mode);
			}
		}

		private void CanvasOnMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (editingItem != null)
			{
				if (editingItem is Rectangle rec)
				{
					// A rectangle is dropped only when both sides are under 11. A click without a
					// drag leaves the initial 10x10 rectangle and removes it, while a 10x40 drag
					// keeps it.
					if (rec != null && rec.Width < 11 && rec.Height < 11)
					{
						canvas.Children.Remove(rec);
					}
					else
					{
						OnMasksEdited();
					}
				}
			}

			NotifyOfPropertyChange(() => HasMaskRects);
			initialPoint = null;
			editingItem = null;
		}

		private void CanvasOnMouseMove(object sender, MouseEventArgs e)
		{
			if (Mode == MouseMode.None ||
				Mode == MouseMode.Select ||
				editingItem == null ||
				initialPoint == null ||
				e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			double x = e.GetPosition(canvas).X;
			double y = e.GetPosition(canvas).Y;
			// Normalises drags that go up or left by moving the shape's origin to the pointer.
			// Example: anchor X 100 and pointer X 60 give Width 40 and Left 60.
			if (editingItem is Shape shape)
			{
				if (x - initialPoint.Value.X <= 0)
				{
					shape.Width = initialPoint.Value.X - x;
					Canvas.SetLeft(shape, x);
				}
				else
				{
					shape.Width = e.GetPosition(canvas).X - initialPoint.Value.X;
				}
				if (y - initialPoint.Value.Y <= 0)
				{
					shape.Height = initialPoint.Value.Y - y;
					Canvas.SetTop(shape, y);
				}
				else
				{
					shape.Height = e.GetPosition(canvas).Y - initialPoint.Value.Y;
				}
			}
		}

		private void CanvasOnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode == MouseMode.None || Mode == MouseMode.Select) return;
			if (e.ChangedButton == MouseButton.Left)
			{
				initialPoint = e.GetPosition(canvas);
				// Pointer coordinates are truncated to int before the rectangle is placed.
				editingItem = AddRect((int)initialPoint.Value.X, (int)initialPoint.Value.Y, 10, 10);
			}
		}

		private Rectangle AddRect(int left, int top, int width, int height)
		{
			var r = new Rectangle
			{
				Width = width,
				Height = height,
				Fill = shapeBrush,
				StrokeThickness = 0
			};
			// Each rectangle gets the selection-toggle handler; Delete removes it again.
			r.MouseDown += this.ShapeOnMouseDown;
			canvas.Children.Add(r);
			Canvas.SetLeft(r, left);
			Canvas.SetTop(r, top);

			return r;
		}

		private void AddRect(MaskRect maskRect)
		{
			AddRect(maskRect.Left, maskRect.Top, maskRect.Width, maskRect.Height);
		}

		private void Delete(IEnumerable<Shape> shapes)
		{
			// Copied to a list first, because the callers pass live queries over canvas.Children,
			// and removing children while enumerating them would change the collection mid-loop.
			var collection = shapes.ToList();
			foreach (var shape in collection)
			{
				shape.MouseDown -= this.ShapeOnMouseDown;
				this.canvas.Children.Remove(shape);
			}

			NotifyOfPropertyChange(() => HasMaskRects);
			NotifyOfPropertyChange(() => HasSelectedMaskRects);
		}

		private void ShapeOnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if(Mode != MouseMode.Select)
			{
				return;
			}

			if (sender is Shape shape)
			{
				if (shape.StrokeThickness > 0)
				{
					shape.Stroke = this.strokeBrush;
					shape.StrokeThickness = 0;
				}
				else
				{
					shape.Stroke = this.strokeBrush;
					shape.StrokeThickness = 2;
				}
				NotifyOfPropertyChange(() => HasSelectedMaskRects);
			}
		}

		/// <summary>
		///     Retrieves the list of mask rectangles configured by the user.
		/// </summary>
		public IEnumerable<MaskRect> GetMaskRects()
		{
			// Lazy iterator: the canvas is read only when the result is enumerated. Every child is
			// cast to Rectangle, and positions and sizes are truncated, so a Width of 40.7 gives
			// 40.
			foreach (var rect in canvas.Children.Cast<Rectangle>())
			{
				yield return new MaskRect((int)Canvas.GetLeft(rect), (int)Canvas.GetTop(rect),
					(int)rect.Width, (int)rect.Height);
			}
		}

		public void SetMaskRects(IEnumerable<MaskRect> maskRects)
		{
			// Replaces every shape without raising MasksEdited, so loading a mask is not treated
			// as a user edit.
			this.Delete(canvas.Children.Cast<Shape>());
			foreach (var mr in maskRects)
			{
				this.AddRect(mr);
			}

			NotifyOfPropertyChange(() => HasMaskRects);
		}

		public void DeleteSelected()
		{
			this.Delete(canvas.Children.Cast<Shape>().Where(shp => shp.StrokeThickness > 0));

			// Drawing mode is turned back on once nothing is left to select.
			if(canvas.Children.Count == 0)
			{
				Mode = MouseMode.Rect;
			}

			OnMasksEdited();
		}

		public void DeleteAll()
		{
			this.Delete(canvas.Children.Cast<Shape>());
			Mode = MouseMode.Rect;
			OnMasksEdited();
		}

		protected override void OnViewAttached(object view, object context)
		{
			if (view is CanvasOverlayView cov)
			{
				canvas = cov.DrawingSurface;
				canvas.MouseDown += CanvasOnMouseDown;
				canvas.MouseMove += CanvasOnMouseMove;
				canvas.MouseUp += CanvasOnMouseUp;
				// When the resource is missing, TryFindResource gives null, and the new shapes get
				// no fill.
				shapeBrush = (VisualBrush)cov.TryFindResource("HatchBrush");
			}

			base.OnViewAttached(view, context);
		}

		protected virtual void OnMasksEdited()
		{
			MasksEdited?.Invoke(this, System.EventArgs.Empty);
		}
	}
}
