/*
 * Checks the toolkit's collection types through their public members alone: a stack capped in
 * size, a range whose two ends can each be open or closed, its tolerance helpers, and a table of
 * values addressed either by row and column id or by position. Each test builds its own instance,
 * so the tests share no state and can run in any order.
 */
using System;
using System.Linq;
using torronia.Toolkit.Collections;
using Xunit;

namespace Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void LimitedStackDropsTheOldestItemPastItsCapacity()
        {
            var stack = new LimitedStack<string>(3);
            stack.Push("a");
            stack.Push("b");
            stack.Push("c");
            // The fourth push goes past the capacity of 3, so the oldest item, "a", must be gone,
            // while enumeration still runs newest first.
            stack.Push("d");
            Assert.Equal(3, stack.Count);
            Assert.Equal(new[] { "d", "c", "b" }, stack.ToArray());
            Assert.False(stack.Contains("a"));
            Assert.Equal("d", stack.Pop());
            Assert.Equal("c", stack.Peek());
            // The stack is also checked as a non-generic ICollection: it reports itself
            // unsynchronized, but its SyncRoot must still be an object a caller can lock around a
            // push.
            var collection = (System.Collections.ICollection)stack;
            Assert.False(collection.IsSynchronized);
            lock (collection.SyncRoot) { stack.Push("e"); }
        }

        [Fact]
        public void LimitedStackRefusesPopAndPeekWhenEmpty()
        {
            var stack = new LimitedStack<int>(2);
            // Pop and Peek on an empty stack must throw InvalidOperationException rather than
            // return a default value.
            Assert.Throws<InvalidOperationException>(() => stack.Pop());
            Assert.Throws<InvalidOperationException>(() => stack.Peek());
        }

        [Fact]
        public void RangeHonoursInclusiveAndExclusiveBounds()
        {
            var closed = new Range<int>(1, 5);
            // The two flags say whether the start and the end are included, so this range leaves
            // out 1 and keeps 5; the two-argument form includes both ends.
            var halfOpen = new Range<int>(1, 5, false, true);
            Assert.True(closed.Contains(1));
            Assert.True(closed.Contains(5));
            Assert.False(closed.Contains(6));
            Assert.False(halfOpen.Contains(1));
            Assert.True(halfOpen.Contains(5));
            Assert.False(new Range<int>(1, 5, true, false).Contains(5));
            // ToString writes a square bracket for an included end and a parenthesis for an
            // excluded one, as in interval notation.
            Assert.Equal("[1, 5]", closed.ToString());
            Assert.Equal("(1, 5]", halfOpen.ToString());
        }

        [Fact]
        public void RangeEqualityComparesBoundsAndHandlesNull()
        {
            var a = new Range<int>(1, 5);
            var b = new Range<int>(1, 5);
            var c = new Range<int>(1, 5, false, true);
            Assert.True(a == b);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(a != c);
            // A comparison with null on either side must give false rather than throw, and two
            // null ranges must be equal.
            Assert.False(a == null);
            Assert.False(null == a);
            Assert.True((Range<int>)null == null);
            Assert.False(a.Equals(null));
        }

        [Fact]
        public void RangeExtensionsCompareWithinTolerance()
        {
            var range = new Range<double>(1.0, 2.0);
            // With a tolerance of 0.1 each bound may be off by up to 0.1: 1.05 and 1.95 are each
            // 0.05 off and pass, while 1.2 is 0.2 off and fails.
            Assert.True(range.AlmostEquals(new Range<double>(1.05, 1.95), 0.1));
            Assert.False(range.AlmostEquals(new Range<double>(1.2, 2.0), 0.1));
            // 2.1 and 0.9 lie one full tolerance beyond the bounds and must still count as inside,
            // whereas 2.2 lies two tolerances beyond and must not.
            Assert.True(range.AlmostContains(2.1, 0.1));
            Assert.True(range.AlmostContains(0.9, 0.1));
            Assert.False(range.AlmostContains(2.2, 0.1));
        }

        [Fact]
        public void ValueTableGrowsAndAddressesByIdAndIndex()
        {
            var table = new ValueTable<string, string, double>();
            table.AddRow("r1");
            table.AddColumn("c1");
            table.AddColumn("c2");
            table.SetValue("r1", "c2", 4.5);
            // Row r2 is added after both columns exist, so it must still get a cell for each
            // column; SetValueByIndex(1, 0) then writes row r2, column c1 by position.
            table.AddRow("r2");
            table.SetValueByIndex(1, 0, 7.0);
            Assert.Equal(2, table.RowCount);
            Assert.Equal(2, table.ColumnCount);
            Assert.Equal(4.5, table.GetValue("r1", "c2"));
            Assert.Equal(4.5, table.GetValueByIndex(0, 1));
            Assert.Equal(7.0, table.GetValue("r2", "c1"));
            Assert.Equal(1, table.ColumnIndexOf("c2"));
        }

        [Fact]
        public void ValueTableRefusesAnIdItLacks()
        {
            var table = new ValueTable<string, string, int>(new[] { "r" }, new[] { "c" });
            // An id the table lacks, whether a row or a column and whether read or written, must
            // throw IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => table.GetValue("x", "c"));
            Assert.Throws<IndexOutOfRangeException>(() => table.GetValue("r", "x"));
            Assert.Throws<IndexOutOfRangeException>(() => table.SetValue("x", "c", 1));
        }
    }
}
