/*
 * A double-precision rectangle in which y grows upward: Top is y plus Height and Bottom is y.
 * Equality compares all four values with a 0.00001 tolerance, and Empty is the all-zero value.
 * Union treats an Empty first argument as absent, which is how the fixture builds its area from
 * nothing.
 */
using JoeScan.Pinchot;
using System;
using System.Globalization;

namespace RalveNia.AutoAlign
{
    public struct Rect
    {
        //
        // Static Fields
        //

        #region Static Fields

        /// <summary>
        /// Represents a rectangle whose coordinates and size are all zero.
        /// </summary>
        public static readonly Rect Empty;

        #endregion

        //
        // Fields
        //

        #region Fields

        private double x;

        private double y;

        private double width;

        private double height;

        #endregion

        //
        // Constructors
        //

        #region Constructors

        public Rect(double x, double y, double width, double height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        #endregion

        //
        // Properties
        //

        #region Properties

        public Point2D Location
        {
            get
            {
                return new Point2D(X, Y);
            }
            set
            {
                // Setting Location changes only X and Y; the size stays the same.
                X = value.X;
                Y = value.Y;
            }
        }

        public double X
        {
            get => x;
            set => x = value;
        }

        public double Y
        {
            get => y;
            set => y = value;
        }

        public double Width
        {
            get => width;
            set => width = value;
        }

        public double Height
        {
            get => height;
            set => height = value;
        }

        public double Left
        {
            get
            {
                return this.X;
            }
        }

        public double Top
        {
            get
            {
                return this.y + this.Height;
            }
        }

        public double Right
        {
            get
            {
                return x + width;
            }
        }

        public double Bottom
        {
            get
            {
                return this.Y;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Unlike ==, this tests for exact zeros rather than using the tolerance.
                return this.height == 0.0 && this.width == 0.0 && this.x == 0.0 && this.y == 0.0;
            }
        }

        public Point2D Center
        {
            get
            {
                // For example, the rectangle (2, 4, 6, 8) has its center at (5, 8).
                return new Point2D(X + Width / 2, y + Height / 2);
            }
        }

        #endregion

        //
        // Static Methods
        //

        #region Static Methods

        #endregion

        //
        // Methods
        //

        #region Methods

        public static Rect Union(Rect a, Rect b)
        {
            // Only the first argument is checked against Empty, so the accumulated area must come
            // first. The result is the bounding box of both: for example, (0, 0, 2, 1) with (1,
            // -1, 3, 1) gives (0, -1, 4, 2).
            if(a == Empty)
            {
                return b;
            }

            double left = Math.Min(a.X, b.X);
            double right = Math.Max(a.X + a.Width, b.X + b.Width);
            // Here top means the smaller y, which is the opposite of the Top property.
            double top = Math.Min(a.Y, b.Y);
            double bottom = Math.Max(a.Y + a.Height, b.Y + b.Height);

            return new Rect(left, top, right - left, bottom - top);
        }

        #endregion

        //
        // Operators
        //

        #region Operators

        public static bool operator== (Rect left, Rect right)
        {
            return Math.Abs(left.X - right.X) < 0.00001
                && Math.Abs(left.Y - right.Y) < 0.00001
                && Math.Abs(left.Width - right.Width) < 0.00001 
                && Math.Abs(left.Height - right.Height) < 0.00001;
        }

        public static bool operator!= (Rect left, Rect right)
        {
            return !(left == right);
        }

        #endregion

        //
        // Public Methods
        //

        #region Public Methods

        /// <summary>
        ///  Whether the rect contains a certain point.
        /// </summary>
        public bool Contains(double cx, double cy)
        {
            // This is a half-open test: the left and bottom edges are inside and the right and top
            // edges are not, so a rectangle with zero width or height contains no point.
            return this.X <= cx && cx < this.X + this.Width &&
                   this.Y <= cy && cy < this.Y + this.Height;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public readonly override int GetHashCode()
        {
            return HashCode.Combine(this.x, this.y, this.width, this.height);
        }

        public readonly override string ToString()
        {
            // Uses the current culture, so the decimal separator follows the machine's settings.
            return
                "{X=" + X.ToString(CultureInfo.CurrentCulture) +
                ",Y=" + Y.ToString(CultureInfo.CurrentCulture) +
                ",Width=" + Width.ToString(CultureInfo.CurrentCulture) +
                ",Height=" + Height.ToString(CultureInfo.CurrentCulture) + "}";
        }

        public readonly override bool Equals(object obj)
        {
            if (!(obj is Rect value))
                return false;

            return Math.Abs(value.X - this.X) < 0.00001
                && Math.Abs(value.Y - this.Y) < 0.00001
                && Math.Abs(value.Width - this.Width) < 0.00001
                && Math.Abs(value.Height - this.Height) < 0.00001;
        }

        #endregion
    }
}
