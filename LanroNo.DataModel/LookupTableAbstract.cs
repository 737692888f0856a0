/*
 * Keeps a fixed-size grid of uint cells in one row-major list and moves it to and from DataTable
 * rows. NewInstance builds a grid from a rectangle of string cells. FlushData appends the grid as
 * rows whose values start at column 2, and Find locates a value. Cells start at uint.MaxValue
 * unless another default is given. Enumeration yields every cell in row-major order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;

namespace LanroNo.DataModel
{
    public class LookupTableAbstract : IEnumerable
    {
        private List<uint> lookupNodes;
        public int Columns;
        public int Rows;

        private IEnumerator iter; 

        public LookupTableAbstract(int col, int row)
        {
            Columns = col;
            Rows = row;
            lookupNodes = new List<uint>(col * row);
            for (int i = 0; i < col * row; ++i)
            {
                lookupNodes.Add(uint.MaxValue);
            }

            // A single shared enumerator is created once; GetEnumerator rewinds it, so each
            // foreach over this table starts at the first cell.
            iter = new LookupTableEnumerator(ref lookupNodes);
        }

        public LookupTableAbstract(int col, int row, uint defaultValue)
        {
            Columns = col;
            Rows = row;
            lookupNodes = new List<uint>(col * row);
            for (int i = 0; i < col * row; ++i)
            {
                lookupNodes.Add(defaultValue);
            }

            iter = new LookupTableEnumerator(ref lookupNodes);
        }


        /// <summary>
        /// Uses the row-major index row * Columns + col; e.g. with 8 columns, col 3 of row 2 is
        /// cell 19.
        /// </summary>
        public void SetValue(int col, int row, uint data)
        {
            lookupNodes[row * Columns + col] = data;
        }

        public uint GetValue(int col, int row)
        {
            return lookupNodes[row * Columns + col];
        }

        /// <summary>
        /// Scans rows, then columns, and returns {row, col} of the first cell equal to t, each cast
        /// to byte. {0xFF, 0xFF} means no cell matched.
        /// </summary>
        public byte[] Find(uint t)
        {
            byte[] result = { 0xff, 0xff };

            for(int i = 0; i < Rows; ++i)
            {
                for(int j = 0; j < Columns; ++j)
                {
                    if (t == lookupNodes[i * Columns + j])
                    {
                        result[0] = (byte)i;
                        result[1] = (byte)j;
                        return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends one DataRow per grid row. Column 0 gets uint.MaxValue as a placeholder, and
        /// column 1 is left unset for the caller. Columns 2 onward take grid columns 0, 1 and so
        /// on, so dt may have at most Columns + 2 columns.
        /// </summary>
        public void FlushData(ref DataTable dt)
        {
            for (int i = 0; i < Rows; ++i)
            {
                DataRow dr = dt.NewRow();
                dr[0] = uint.MaxValue;
                for (int j = 2; j < dr.Table.Columns.Count; ++j)
                {
                    dr[j] = lookupNodes[i * Columns + j - 2];
                }
                dt.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Copies the inclusive rectangle startRow..endRow by startCol..endCol into a new grid;
        /// e.g. rows 3 to 22 give 20 grid rows. Every cell must be a string holding a uint, or the
        /// cast or uint.Parse throws.
        /// </summary>
        public static LookupTableAbstract NewInstance( ref DataTable dt,
                                                    int startRow, int startCol, int endRow, int endCol)
        {
            LookupTableAbstract tmp_table = new LookupTableAbstract(endCol - startCol + 1, endRow - startRow + 1);

            for (int i = startRow; i <= endRow; ++i)
            {
                DataRow dr = dt.Rows[i];
                for (int j = startCol; j <= endCol; ++j)
                {
                    uint tmp = uint.Parse( (string)(dr[j]));
                    tmp_table.SetValue(j - startCol, i - startRow, tmp);
                }
            }

            return tmp_table;
        }

        public IEnumerator GetEnumerator()
        {
            iter.Reset();
            return iter;
        }
    }

    /// <summary>
    /// Walks the owning table's list by position. It reads that list live, so values set after
    /// creation are seen.
    /// </summary>
    internal class LookupTableEnumerator : IEnumerator
    {
        private List<uint> table;
        private int position = -1;

        public LookupTableEnumerator(ref List<uint> list)
        {
            table = list;
        }

        public bool MoveNext()
        {
            if (position < table.Count - 1)
            {
                position++;
                return true;
            }
            else
            {
                return false;
            }
            
        }

        public void Reset()
        {
           position = -1;
        }

        public object Current
        {
            get
            {
                // Next line implements "if IEnumerator.Current is called before 
                // IEnumerator.MoveNext, which is illegal" delegate.
                if (position == -1)
                    throw new InvalidOperationException();

                // Next lines implement "if IEnumerator.Current is called after 
                // IEnumerator.MoveNext returned false, which is illegal" delegate.
                if (position >= table.Count)
                {
                    throw new InvalidOperationException();
                }
                return table[position];
            }
        }
    }
}
