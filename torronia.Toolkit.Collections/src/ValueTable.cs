using System;
using System.Collections.Generic;
using System.Linq;

namespace torronia.Toolkit.Collections {
    /// <summary>
    /// Represents a 2-dimensional table of values organized by row and column where
    /// columns are identified by a unique identifier.
    /// </summary>
    /// <typeparam name="C">
    /// Column identifier type
    /// </typeparam>
    /// <typeparam name="V">
    /// Value type
    /// </typeparam>
    public class ValueTable<R,C, V>
    {
        /// <summary>
        /// Invariant: _values has one inner list per entry in _rIds, in the same order, and every
        /// inner list has exactly one entry per entry in _cIds. Every method that adds rows or
        /// columns keeps these lengths in step.
        /// </summary>
        private List<C> _cIds;
        private List<R> _rIds;
        private List<List<V>> _values;

        /// <summary>
        /// Initializes a new instance of <see cref="torronia.Toolkit.Collections.ValueTable{R,C,V}"/>  that is empty
        /// containing zero rows and zero columns.
        /// </summary>
        public ValueTable()
        {
            _cIds = new List<C>();
            _rIds = new List<R>();
            _values = new List<List<V>>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="torronia.Toolkit.Collections.ValueTable{R,C,V}"/> with the specified number of rows and columns
        /// </summary>
        /// <param name="rowCount">
        /// The initial row count
        /// </param>
        /// <param name="columnCount">
        /// The initial colun count
        /// </param>
        public ValueTable(int rowCount, int columnCount)
        {
            _cIds = new List<C>();
            for(int c = 0; c < columnCount; c++)
            {
                // Every column identifier starts as default(C). Lookups by identifier therefore
                // match only the first such column, so cells in the rest can only be reached by
                // index.
                _cIds.Add(default(C));
            }

            _rIds = new List<R>();
            _values = new List<List<V>>();
            for (int r = 0; r < rowCount; r++)
            {
                _rIds.Add(default(R));
                List<V> row = new List<V>(columnCount);
                for (int c = 0; c < columnCount; c++)
                {
                    row.Add(default(V));
                }
                _values.Add(row);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="torronia.Toolkit.Collections.ValueTable{R,C,V}"/> with the specified row and column identifiers.  The length of
        /// <paramref name="rowIds"/> defines the initial number of rows and the length of <paramref name="columnIds"/>
        /// defines the iniitial number of columns.
        /// </summary>
        /// <param name="rowIds">
        /// The initial row identifiers
        /// </param>
        /// <param name="columnIds">
        /// The initial column identifiers
        /// </param>
        public ValueTable(ICollection<R> rowIds, ICollection<C> columnIds)
        {
            // The identifier collections are copied, so later changes to the caller's collections
            // do not affect the table. Duplicate identifiers are allowed, and lookup finds only
            // the first match.
            _cIds = new List<C>(columnIds);
            _rIds = new List<R>(rowIds);
            _values = new List<List<V>>();
            // rowIds.Count() counts the caller's collection rather than the copy made above; the
            // two have the same length at this point, so the loop still builds one row per
            // identifier.
            for(int rc = 0; rc < rowIds.Count(); rc++)
            {
                List<V> row = new List<V>(_cIds.Count);
                for (int c = 0; c < _cIds.Count; c++)
                {
                    row.Add(default(V));
                }
                _values.Add(row);
            }
        }

        /// <summary>
        /// Gets the number of columns in the table
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return _cIds.Count;
            }
        }

        /// <summary>
        /// Gets the array of column identifiers which represent the columns in this 
        /// table.  Column identifiers represent the 2nd dimension in 
        /// a 2-dimensional representation
        /// </summary>
        public C[] ColumnIds
        {
            get
            {
                // A new array is returned each time, so changing it never alters the table's
                // identifiers.
                return _cIds.ToArray();
            }
        }

        /// <summary>
        /// Gets the number of rows in the table
        /// </summary>
        public int RowCount
        {
            get
            {
                return _rIds.Count;
            }
        }

        /// <summary>
        /// Gets the array of row indentifiers which represent the rows in this 
        /// table.  Row identifiers represent the 1st dimension in 
        /// a 2-dimensional representation
        /// </summary>
        public R[] RowIds
        {
            get
            {
                return _rIds.ToArray();
            }
        }

        /// <summary>
        /// Adds a column to the end of this table.  Column identifier is null.
        /// </summary>
        public void AddColumn()
        {
            AddColumn(default(C));
        }

        /// <summary>
        /// Adds a column to the end of this table with the specified column
        /// identifier
        /// </summary>
        /// <param name="columnId">
        /// The column identifier for the added column
        /// </param>
        public void AddColumn(C columnId)
        {
            // The identifier is appended before the rows are widened, keeping each row's new last
            // cell at the same index as the new identifier.
            _cIds.Add(columnId);
            // need to add a new value to each of the rows
            // in order to expand the row size
            for(int r = 0; r < _rIds.Count; r++)
            {
                // Every existing row gets a default(V) cell so that all rows stay the same width
                // as _cIds.
                _values[r].Add(default(V));
            }
        }

        /// <summary>
        /// Adds a row to the end of this table
        /// </summary>
        public void AddRow()
        {
            AddRow(default(R));
        }

        /// <summary>
        /// Adds a row to the end of this table
        /// </summary>
        public void AddRow(R rowId)
        {
            _rIds.Add(rowId);
            // The new row is filled to the current column count so it lines up with the existing
            // rows.
            List<V> row = new List<V>();
            for(int c = 0; c < _cIds.Count; c++)
            {
                row.Add(default(V));
            }
            _values.Add(row);
        }

        /// <summary>
        /// Clears all rows, columns, and values from this table
        /// </summary>
        public void Clear()
        {
            // All three lists are cleared together, which keeps the row and column lengths in
            // step.
            _cIds.Clear();
            _rIds.Clear();
            _values.Clear();
        }

        /// <summary>
        /// Returns the index of the specified column identifier
        /// </summary>
        /// <param name="columnId">
        /// The identifier to search for
        /// </param>
        /// <returns>
        /// The index of the column, -1 if not found.
        /// </returns>
        public int ColumnIndexOf(C columnId)
        {
            return _cIds.IndexOf(columnId);
        }

        /// <summary>
        /// Gets the value of the cell associated with the specified row and column identifiers
        /// </summary>
        /// <param name="rowId">
        /// The row identifier to search for
        /// </param>
        /// <param name="columnId">
        /// The column identifier to search for
        /// </param>
        /// <returns>
        /// The value associated with the specified row and column identifiers
        /// </returns>
        public V GetValue(R rowId, C columnId)
        {
            // Identifier lookup uses List.IndexOf with default equality, so it takes linear time
            // and returns the first match when identifiers repeat.
            int r = _rIds.IndexOf(rowId);
            if (r == -1)
            {
                string msg = "Row identifier not found: " + rowId;
                throw new IndexOutOfRangeException(msg);
            }

            int c = _cIds.IndexOf(columnId);
            if (c == -1)
            {
                string msg = "Column identifier not found: " + columnId;
                throw new IndexOutOfRangeException(msg);
            }

            return _values[r][c];
        }

        /// <summary>
        /// Gets the value at the specified row and column index
        /// </summary>
        /// <param name="rowIndex">
        /// The row index
        /// </param>
        /// <param name="columnIndex">
        /// The column index
        /// </param>
        /// <returns>
        /// The value at the specified row and column index
        /// </returns>
        public V GetValueByIndex(int rowIndex, int columnIndex)
        {
            // No bounds check is made here, so an index outside the table throws
            // ArgumentOutOfRangeException from the list, not the IndexOutOfRangeException raised
            // by the identifier-based lookup.
            return _values[rowIndex][columnIndex];
        }

        /// <summary>
        /// Returns the index of the specified row identifier
        /// </summary>
        /// <param name="rowId">
        /// The identifier to search for
        /// </param>
        /// <returns>
        /// The index of the row, -1 if not found.
        /// </returns>
        public int RowIndexOf(R rowId)
        {
            return _rIds.IndexOf(rowId);
        }

        /// <summary>
        /// Sets the value at the specified row identifier and column identifier
        /// </summary>
        /// <param name="rowId">
        /// The row identifier
        /// </param>
        /// <param name="columnId">
        /// The column identifier
        /// </param>
        /// <param name="value">
        /// The value to set (can be null)
        /// </param>
        public void SetValue(R rowId, C columnId, V value)
        {
            // The row is resolved before the column, so if both identifiers are missing only the
            // row error is reported.
            int r = _rIds.IndexOf(rowId);
            if(r == -1)
            {
                string msg = "Row identifier not found: " + rowId;
                throw new IndexOutOfRangeException(msg);
            }

            int c = _cIds.IndexOf(columnId);
            if (c == -1)
            {
                string msg = "Column identifier not found: " + columnId;
                throw new IndexOutOfRangeException(msg);
            }

            _values[r][c] = value;
        }

        /// <summary>
        /// Sets the value a the specified row and column index
        /// </summary>
        /// <param name="rowIndex">
        /// The row index
        /// </param>
        /// <param name="colIndex">
        /// The column index
        /// </param>
        /// <param name="value">
        /// The value to set a this index (can be null)
        /// </param>
        public void SetValueByIndex(int rowIndex, int colIndex, V value)
        {
            // Assigning by index replaces an existing cell only; it never grows the table, so an
            // index past the end throws ArgumentOutOfRangeException.
            _values[rowIndex][colIndex] = value;
        }
    }
}
