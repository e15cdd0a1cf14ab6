/*
 * Tolerance-based equality for double and float plus range clamping for uint and int.
 */
using System;

namespace ScanSystemBuilder
{
    public static class NumberExtensions
    {
        private const double MACHINE_DOUBLE_EPSILON = 2.220446049250313e-16;
        private const float MACHINE_FLOAT_EPSILON = 1.192093e-07f;
            
            
        /// <summary>
        /// Relative test |a−b| / (|a|+|b|+1) &lt; epsilon; the +1 makes it nearly absolute near
        /// zero, so 0 equals 1e-17 but not 1e-15. Infinities match only the same-signed infinity,
        /// and NaN matches nothing, not even NaN.
        /// </summary>
        public static bool ApproximatelyEquals(this double source, double other)
        {
            if (double.IsPositiveInfinity(source)) return double.IsPositiveInfinity(other);
            if (double.IsNegativeInfinity(source)) return double.IsNegativeInfinity(other);

            return Math.Abs(source - other) /
                (Math.Abs(source) + Math.Abs(other) + 1) < MACHINE_DOUBLE_EPSILON;
        }
        
        public static bool ApproximatelyEquals(this float source, float other)
        {
            if (float.IsPositiveInfinity(source)) return float.IsPositiveInfinity(other);
            if (float.IsNegativeInfinity(source)) return float.IsNegativeInfinity(other);

            return Math.Abs(source - other) /
                          (Math.Abs(source) + Math.Abs(other) + 1) < MACHINE_FLOAT_EPSILON;
        }

        /// <summary>
        /// The min bound is tested first, then max; values inside the range pass through unchanged.
        /// </summary>
        public static uint Clamp(this uint value, uint min, uint max) => value < min ? min : value > max ? max : value;

        public static int Clamp(this int value, int min, int max) => value < min ? min : value > max ? max : value;
    }
}
