using System;
using System.Linq;

namespace torronia.Toolkit.Collections {
    /// <summary>
    /// Provides a set of extensions on the <see cref="Range{double}"/> class
    /// that add features for managing the issues associated with floating point
    /// number math.
    /// </summary>
    public static class RangeExtensions
    {
        /// <summary>
        /// Determines whether or not the range approximately equals another range
        /// within a specific tolerance.
        /// </summary>
        /// <param name="range1">
        /// The first range
        /// </param>
        /// <param name="range2">
        /// The second range
        /// </param>
        /// <param name="tolerance">
        /// The range tolerance.  If range2.LowerBound is within the specified range1.LowerBound
        /// plus/minus tolerance and range2.UpperBound is within specified range1.UpperBound
        /// plus/minus the tolerance, then the ranges are considered equal.
        /// </param>
        public static bool AlmostEquals(this Range<double> range1, Range<double> range2, double tolerance)
        {
            // Only the bounds are compared within the tolerance; the inclusion flags are ignored.
            // For example, [1, 5] and (1.05, 4.98) are almost equal with a tolerance of 0.1. A
            // null range1 throws NullReferenceException.
            return Math.Abs(range1.LowerBound - range2.LowerBound) <= tolerance
                && Math.Abs(range1.UpperBound - range2.UpperBound) <= tolerance;
        }

        /// <summary>
        /// Determines if this range almost contains a value.
        /// </summary>
        /// <param name="range">
        /// The range
        /// </param>
        /// <param name="value">
        /// The value to test
        /// </param>
        /// <param name="tolerance">
        /// The tolerance to apply.  If the value falls within +/- the tolerance of
        /// the range, then true is returned.
        /// </param>
        /// <returns>
        /// True if the range contains the specified value within the speified tolerance, false otherwise.
        /// </returns>
        public static bool AlmostContains(this Range<double> range, double value, double tolerance)
        {
            // Expand the range by tolerance on each side before checking if it contains the 
            // value
            return new Range<double>(range.LowerBound - tolerance,
                range.UpperBound + tolerance,
                range.IncludesLowerBound,
                range.IncludesUpperBound).Contains(value);
        }
    }
}
