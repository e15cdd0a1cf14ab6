/*
 * Finds the shift and roll that best place a scanned profile onto an alignment fixture.
 * ApplyAlignment mirrors the profile when the cable is downstream, rotates it by Roll in degrees,
 * translates it by X and Y, and scores the result against the fixture. AlignPosition searches the
 * three values one at a time with steps that grow and shrink, pivoting roll about the fixture
 * center. Property setters raise change notifications so bound views follow the search.
 */
using JoeScan.Pinchot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalveNia.AutoAlign
{
    public class AutoAlign : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Degrees per radian, about 57.2958. Roll is kept in degrees, while step sizes and the
        /// trigonometry use radians.
        /// </summary>
        private const double RHO = 180 / Math.PI;

        private double x, y, roll;

        private double error = double.NaN;

        private AlignmentFixture fixture;

        private bool cableIsDownstream = false ;

        #endregion Fields

        #region Properties

        public double X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
                OnPropertyChanged(nameof(X));
            }
        }

        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
                OnPropertyChanged(nameof(Y));
            }
        }

        public double Roll
        {
            get
            {
                return roll;
            }
            set
            {
                roll = value;
                OnPropertyChanged(nameof(Roll));
            }
        }

        /// <summary>
        /// AlignPosition sets this to the fixture's center before searching, and roll steps pivot
        /// about this point.
        /// </summary>
        public Point2D RotationCenter { get; set; }

        public bool CableIsDownstream
        {
            get
            {
                return cableIsDownstream;
            }
            set
            {
                cableIsDownstream = value;
                OnPropertyChanged(nameof(CableIsDownstream));
            }
        }

        public double Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public AlignmentFixture Fixture
        {
            get => fixture;
            set => fixture = value;
        }

        public int Iterations { get; set; }

        /// <summary>
        /// Maximum number of iterations to execute when optimizing the alignment transform.
        /// </summary>
        public int MaxNumIterations { get; set; } = 100;

        #endregion Properties


        #region Constructors

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Rotates the current translation point about the given center by the angle, so the
        /// transformed profile turns about that center rather than the origin. It also adds the
        /// same angle to Roll, in degrees.
        /// </summary>
        public void ChangeRollAboutPoint(double thetaDeltaRad, double centerX, double centerY)
        {
            Roll += (thetaDeltaRad * RHO);

            double oldX = X;
            double oldY = Y;

            double deltaY = Math.Sin(thetaDeltaRad);
            double deltaX = Math.Cos(thetaDeltaRad);

            // This is the usual rotation about (cx, cy), expanded. For example, a quarter turn
            // about (0, 0) moves X = 1, Y = 0 to X = 0, Y = 1 and adds 90 to Roll.
            X = oldX * deltaX - oldY * deltaY + centerX * (1 - deltaX) + centerY * deltaY;
            Y = oldX * deltaY + oldY * deltaX + centerY * (1 - deltaX) - centerX *deltaY;
        }

        /// <summary>
        /// Apply the alignment transform to all points in the profile
        /// </summary>
        /// <param name="profile">Profile to be transformed</param>
        /// <returns>The transformed profile</returns>
        public IEnumerable<Point2D> ApplyAlignment(IEnumerable<Point2D> profile)
        {
            double deltaY = Math.Sin(Roll / RHO);
            double deltaX = Math.Cos(Roll / RHO);

            // A downstream cable flips the profile's x axis before rotation. For example, with
            // Roll 0, X 1 and Y 2, point (3, 4) maps to (-2, 6), or to (4, 6) with the cable
            // upstream.
            int conveyorDirection = CableIsDownstream ? -1 : 1;

            var result = new List<Point2D>();
            foreach(Point2D p in profile)
            {
                double adjusted_x = p.X * deltaX * conveyorDirection - p.Y * deltaY + X;
                double adjusted_y = p.X * deltaY * conveyorDirection + p.Y * deltaX + Y;

                result.Add(new Point2D(adjusted_x, adjusted_y));

            }

            // Scoring here updates Error on every call, so the search's trial steps show in Error
            // as they happen. Fixture must be set before calling, because it is used here without
            // a check.
            Error = Fixture.GetError(result);

            return result;
        }

        /// <summary>
        /// Variable 0 moves Y, 1 moves X, and 2 turns by step radians about RotationCenter. The
        /// index matches the interval array in AlignPosition.
        /// </summary>
        private void AdjustVariable(int i, double step)
        {
            switch (i)
            {
                case 0:
                    Y += step;
                    break;
                case 1:
                    X += step;
                    break;
                
                case 2:
                    ChangeRollAboutPoint(step, RotationCenter.X, RotationCenter.Y);
                    break;
            }
        }

        /// <summary>
        /// Align the profile on the measurement area
        /// </summary>
        /// <param name="profile">An array containing the profile data</param>
        /// <returns>The error between the transformed profile and measurement area</returns>
        public double AlignPosition(IEnumerable<Point2D> profile)
        {
            if(fixture == null)
            {
                return double.NaN;
            }

            // Starting steps are 0.2 fixture units for Y and X and 0.1 radian (about 5.7 degrees)
            // for roll.
            double[] interval = new double[3];
            interval[0] = 0.2;
            interval[1] = 0.2;
            interval[2] = 0.1;

            RotationCenter = fixture.Center();

            // The profile is materialised once, so every trial transforms the same points.
            var pts = profile as Point2D[] ?? profile.ToArray();
            double prev_error = fixture.GetError(ApplyAlignment(pts));
            if(prev_error == double.MaxValue || double.IsNaN(prev_error))
            {
                Error = double.NaN;
                return Error;
            }

            // For each iteration
            for (int currentIteration = 0; currentIteration < MaxNumIterations; currentIteration++)
            {
                // For each variable in the transform
                for (int i = 0; i < interval.Length; i++)
                {
                    // If this variable is active
                    if (interval[i] != 0.0)
                    {
                        double plus_error = double.NaN;
                        double minus_error = double.NaN;
                        bool improved = false;
                        var loop_done = false;

                        // Check in POSITIVE delta direction
                        while (!loop_done)
                        {
                            // Keeps stepping forward while the error does not rise, growing the
                            // step by 1.5 after each success; the first worse step is undone and
                            // the step halved. For example, with error 1.0 and step 0.2: +0.2
                            // gives 0.8, so the step becomes 0.3; +0.3 gives 0.9, so it is undone
                            // and the step drops to 0.15.
                            AdjustVariable(i, interval[i]);
                            plus_error = fixture.GetError(ApplyAlignment(pts));

                            if (double.IsNaN(plus_error) || double.IsInfinity(plus_error))
                            {
                                // A NaN score, such as when no point lies within the threshold of
                                // any feature, ends the search with X, Y and Roll still at this
                                // trial step.
                                Error = double.NaN;
                                return Error;
                            }

                            // If error decreased
                            if (plus_error <= prev_error)
                            {
                                improved = true;
                                interval[i] = interval[i] * 1.5;
                                prev_error = plus_error;
                            }
                            else // error increased
                            {
                                AdjustVariable(i, -interval[i]);
                                interval[i] = interval[i] * 0.5;
                                loop_done = true;
                            }
                        }

                        loop_done = false;

                        // Check in NEGATIVE delta direction
                        while (!loop_done)
                        {
                            // The backward pass starts from the already reduced step, so in the
                            // example above it first tries -0.15.
                            AdjustVariable(i, -interval[i]);
                            minus_error = fixture.GetError(ApplyAlignment(pts));

                            if (double.IsNaN(minus_error) || double.IsInfinity(minus_error))
                            {
                                Error = double.NaN;
                                return Error;
                            }

                            // If error decreased
                            if (minus_error <= prev_error)
                            {
                                improved = true;
                                interval[i] = interval[i] * 1.5;
                                prev_error = minus_error;
                            }
                            else // error increased
                            {
                                AdjustVariable(i, interval[i]);
                                interval[i] = interval[i] * 0.5;
                                loop_done = true;
                            }
                        }

                        // neither direction improved
                        if (!improved)
                        {
                            // if images are close enough, jump farther
                            if ((plus_error + minus_error - 2 * prev_error) < prev_error / 20.0)
                            {
                                interval[i] = interval[i] * 2;
                                if (plus_error < minus_error)
                                {
                                    AdjustVariable(i, interval[i] / 2.0);
                                }
                                else
                                {
                                    AdjustVariable(i, -interval[i] / 2.0);
                                }

                                // The moved pose becomes the new baseline even when its error is
                                // higher than before.
                                prev_error = fixture.GetError(ApplyAlignment(pts));

                                if (double.IsNaN(prev_error) || double.IsInfinity(prev_error))
                                {
                                    Error = double.NaN;
                                    return Error;
                                }
                            }
                            else  // otherwise, search from closer range
                            {
                                interval[i] = interval[i] * 0.5;
                            }
                        } // end of "not improved" situation
                    }
                }
                Iterations = currentIteration;
            }

            // The final score is recomputed on the finished pose, so Error matches X, Y and Roll.
            UpdateError(pts);

            return Error;
        }

        public void UpdateError(IEnumerable<Point2D> points)
        {
            if(Fixture != null && points != null)
            {
                Error = Fixture.GetError(ApplyAlignment(points));
            }
            else
            {
                Error = double.NaN;
                Iterations = 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
