/*
 * Holds the four edges of an axis-aligned rectangle and reports edits through events. Each edge
 * setter notifies CanSet and raises ActiveWindowChanged only while top ≥ bottom and left ≤ right.
 * Set and Cancel just raise Accepted and Canceled; listeners read the corners from CurrentRect.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using System;
using System.Collections.Generic;

namespace RalveNia.Workspaces.Window;

public class RectEditorViewModel : Screen
{
    private double top;
    private double left;
    private double right;
    private double bottom;

    public event EventHandler Canceled;
    public event EventHandler Accepted;
    public event EventHandler ActiveWindowChanged;

    public double Top
    {
        get => top;
        set
        {
            // Equal values return early, so no notifications or events fire for them.
            if (value.Equals(top))
            {
                return;
            }
            top = value;
            NotifyOfPropertyChange(() => Top);
            NotifyOfPropertyChange(() => CanSet);
            // Invalid intermediate rectangles, such as a top typed below the bottom, are not
            // reported.
            if (CanSet)
            {
                OnActiveWindowChanged();
            }
        }
    }

    public double Left
    {
        get => left;
        set
        {
            if (value.Equals(left))
            {
                return;
            }
            left = value;
            NotifyOfPropertyChange(() => Left);
            NotifyOfPropertyChange(() => CanSet);
            if (CanSet)
            {
                OnActiveWindowChanged();
            }
        }
    }

    public double Right
    {
        get => right;
        set
        {
            if (value.Equals(right))
            {
                return;
            }
            right = value;
            NotifyOfPropertyChange(() => Right);
            NotifyOfPropertyChange(() => CanSet);
            if (CanSet)
            {
                OnActiveWindowChanged();
            }
        }
    }

    public double Bottom
    {
        get => bottom;
        set
        {
            if (value.Equals(bottom))
            {
                return;
            }
            bottom = value;
            NotifyOfPropertyChange(() => Bottom);
            NotifyOfPropertyChange(() => CanSet);
            if (CanSet)
            {
                OnActiveWindowChanged();
            }
        }
    }

    /// <summary>
    /// Starting from zeros, the setters leave a rectangle from (-3, 3) to (3, 0). Bottom = 0.0
    /// matches the default and returns early.
    /// </summary>
    public RectEditorViewModel()
    {
        Top = 3.0;
        Bottom = 0.0;
        Left = -3.0;
        Right = 3.0;
    }

    public void Set()
    {
        OnAccepted();
    }

    public void Cancel()
    {
        OnCanceled();
    }

    /// <summary>
    /// Equal edges pass, so a zero-width or zero-height rectangle counts as valid.
    /// </summary>
    public bool CanSet => Top >= Bottom && Left <= Right;

    public IEnumerable<Point2D> CurrentRect
    {
        get
        {
            // A new list on each read, with the corners in order top-left, top-right,
            // bottom-right, bottom-left.
            return new List<Point2D>
            {
                new(Left, Top),
                new(Right, Top),
                new(Right, Bottom),
                new(Left, Bottom)
            };
        }
    }

    protected virtual void OnCanceled()
    {
        Canceled?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnActiveWindowChanged()
    {
        ActiveWindowChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Lets a listener that subscribes after construction receive the current rectangle, provided
    /// it is valid.
    /// </summary>
    public void Init()
    {
        if (this.CanSet)
            OnActiveWindowChanged();
    }

    protected virtual void OnAccepted()
    {
        Accepted?.Invoke(this, EventArgs.Empty);
    }
}
