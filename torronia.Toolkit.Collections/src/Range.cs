using System;

namespace torronia.Toolkit.Collections {
    /// <summary>
    /// Represents a range between a lower bound and an upper bound.
    /// </summary>
    /// <typeparam name="T">
    /// Type of range
    /// </typeparam>
    public sealed class Range<T> : IEquatable<Range<T>> where T : IComparable<T>
    {
        private readonly T _lowerBound;
        private readonly T _upperBound;
        private readonly bool _includesLowerBound;
        private readonly bool _includesUpperBound;

        /// <summary>
        /// Initializes a new instance of <see cref="Range{T}"/> that represents a range
        /// bounded at its lower and upper ends.  The range is inclusive between its lower
        /// and upper bounds.
        /// </summary>
        /// <param name="lowerBound">
        /// The lower boundary of the range
        /// </param>
        /// <param name="upperBound">
        /// The upper boundary of the range
        /// </param>
        public Range(T lowerBound, T upperBound)            
        {
            // This constructor never checks that the lower bound is at most the upper bound. If
            // they are reversed, Contains returns false for every value.
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            _includesLowerBound = true;
            _includesUpperBound = true;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Range{T}"/> that represents a range
        /// bounded at its lower and upper ends.  The range may be inclusive or not
        /// inclusive at either of its lower and upper bounds.
        /// </summary>
        /// <param name="includesLowerBound">
        /// If true, the range is inclusive at its lower bound.  Values equaling exactly
        /// the lower bound are considered part of the range.  If false, the range is not
        /// inclusive at its lower bound.  Values equaling exactly the lower bound are 
        /// not considered part of the range.
        /// </param>
        /// <param name="includesUpperBound">
        /// If true, the range is inclusive at its upper bound.  Values equaling exactly
        /// the upper bound are considered part of the range.  If false, the range is not
        /// inclusive at its upper bound.  Values equaling exactly the upper bound are 
        /// not considered part of the range.
        /// </param>
        public Range(T lowerBound, T upperBound, bool includesLowerBound, bool includesUpperBound)
        {
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            _includesLowerBound = includesLowerBound;
            _includesUpperBound = includesUpperBound;
        }

        /// <summary>
        /// Gets whether or not this range is inclusive at its lower boundary
        /// </summary>
        public bool IncludesLowerBound
        {
            get
            {
                return _includesLowerBound;
            }
        }

        /// <summary>
        /// Gets whether or not this range is inclusive at its upper boundary
        /// </summary>
        public bool IncludesUpperBound
        {
            get
            {
                return _includesUpperBound;
            }
        }

        /// <summary>
        /// Gets the lower boundary of the range.
        /// </summary>
        public T LowerBound
        {
            get
            {
                return _lowerBound;
            }
        }

        /// <summary>
        /// Gets the upper boundary of the range
        /// </summary>
        public T UpperBound
        {
            get
            {
                return _upperBound;
            }
        }

        /// <summary>
        /// Determines whether or not the specified value is contained within this range
        /// </summary>
        /// <param name="value">
        /// The value to check
        /// </param>
        /// <returns>
        /// True if the value is contained withing the range, false if not.
        /// </returns>
        public bool Contains(T value)
        {
            // A null value is never in the range. For a value type T this comparison is always
            // false, so the check only matters for reference types.
            if(value == null)
            {
                return false;
            }

            // The comparison is made from the bound's side, so a positive result means the value
            // lies below the lower bound. An inclusive bound rejects only values strictly below
            // it; an exclusive bound also rejects a value equal to it. For [1, 5], the value 1
            // passes, but for (1, 5] it fails.
            if(_includesLowerBound && _lowerBound.CompareTo(value) > 0 || 
                !_includesLowerBound && _lowerBound.CompareTo(value) >= 0)
            {
                return false;
            }

            // This mirrors the lower check: a negative result means the value lies above the upper
            // bound. For [1, 5) the value 5 is rejected, while for [1, 5] it is accepted.
            if(_includesUpperBound && _upperBound.CompareTo(value) < 0 ||
                !_includesUpperBound && _upperBound.CompareTo(value) <= 0)
            {
                return false;
            }

            return true;            
        }

        /// <summary>
        /// Determines whether or not the specifed object is equal to this Range
        /// </summary>
        /// <param name="obj">
        /// The object to check
        /// </param>
        /// <returns>
        /// True if the specified value is equal to this Range, false otherwise
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a Range of the same T, including null, is unequal, since the
            // is test fails for it.
            if(obj is Range<T>)
            {
                return Equals((Range<T>)obj);
            }

            return false;
        }

        /// <summary>
        /// Determines if the specified value is equal to the this Range
        /// </summary>
        /// <param name="other">
        /// The value to check
        /// </param>
        /// <returns>
        /// True if the specified value is equal to this Range, false otherwise.
        /// </returns>
        public bool Equals(Range<T> other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Bounds are compared with Equals rather than CompareTo, so equality follows T's own
            // Equals. A null lower or upper bound makes this call throw NullReferenceException.
            return _lowerBound.Equals(other.LowerBound) 
                && _upperBound.Equals(other.UpperBound)
                && _includesLowerBound == other.IncludesLowerBound
                && _includesUpperBound == other.IncludesUpperBound;
        }

        /// <summary>
        /// Returns a hash code
        /// </summary>
        /// <returns>
        /// An integer hash code for the value.
        /// </returns>
        public override int GetHashCode()
        {
            // Because XOR is order-insensitive, swapping the bounds or the two inclusion flags
            // gives the same hash. Equal ranges still always hash alike, because every field used
            // here is also compared in Equals.
            return _upperBound.GetHashCode() ^ _lowerBound.GetHashCode() ^ _includesUpperBound.GetHashCode() ^ _includesLowerBound.GetHashCode();
        }

        /// <summary>
        /// Returns a string representation of this Range instance
        /// </summary>
        /// <returns>
        /// A string that represents this Range instance
        /// </returns>
        public override string ToString()
        {
            // This uses interval notation: a square bracket marks an inclusive end and a
            // parenthesis marks an exclusive end, so a range from 1 inclusive to 5 exclusive
            // prints as "[1, 5)".
            return (IncludesLowerBound ? "[" : "(")
                + LowerBound.ToString()
                + ", "
                + UpperBound.ToString()
                + (IncludesUpperBound ? "]" : ")");
        }

        /// <summary>
        /// Determines whether or not the specified values are equal
        /// </summary>
        /// <param name="range1">
        /// The Range on the left
        /// </param>
        /// <param name="range2">
        /// The Range on the right
        /// </param>
        /// <returns>
        /// True if the ranges are equal, false otherwise.
        /// </returns>
        public static bool operator==(Range<T> range1, Range<T> range2)
        {
            // The null check comes first because range1.Equals would throw on a null receiver. Two
            // nulls are equal, and null against a non-null range is unequal.
            if (ReferenceEquals(range1, null))
            {
                return ReferenceEquals(range2, null);
            }

            return range1.Equals(range2);
        }

        /// <summary>
        /// Determines whether or not the specified values are different
        /// </summary>
        /// <param name="range1">
        /// The Range on the left
        /// </param>
        /// <param name="range2">
        /// The Range on the right
        /// </param>
        /// <returns>
        /// True if the ranges are different, false otherwise.
        /// </returns>
        public static bool operator !=(Range<T> range1, Range<T> range2)
        {
            return !(range1 == range2);
        }
    }
}
