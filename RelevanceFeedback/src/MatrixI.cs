/*
 * Holds a rectangular int matrix in a two-dimensional array, with binary load and save through
 * streams and static helpers to transpose, add, multiply, divide, resize and sort one column.
 * Transpose, the two-argument Add and Multiply build new matrices. The ref overloads of Add and
 * Divide change the existing Data array, which every reference to that matrix sees. Resize is the
 * only helper that replaces the caller's reference. The stream layout is rows and columns as
 * Int32, then every value row by row.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public class MatrixI : IStorageObject
    {
        private int m_rows;
        private int m_columns;
        /// <summary>
        /// Kept in step with m_rows and m_columns, because the byte offsets used in the copy
        /// constructor and in Resize are computed from those counts.
        /// </summary>
        private int[,] m_data;

        public int Rows { get { return m_rows; } }
        public int Columns { get { return m_columns; } }

        public int[,] Data { get { return m_data; } }

        public MatrixI(int rows, int columns)
        {
            m_rows = rows;
            m_columns = columns;
            m_data = new int[m_rows, m_columns];
        }

        public MatrixI(MatrixI m)
        {
            m_rows = m.Rows;
            m_columns = m.Columns;
            m_data = new int[m_rows, m_columns];

            // A rectangular array is one contiguous row-major block, so a single copy of rows *
            // columns * 4 bytes duplicates every cell; a 3x2 matrix copies 24 bytes.
            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns * 4);
        }

        public bool FromStream(Stream stream)
        {
            try
            {
                // Disposing the reader at the end of this block also closes the caller's stream,
                // so the stream cannot be used after this call.
                using (BinaryReader br = new BinaryReader(stream))
                {
                    m_rows = br.ReadInt32();
                    m_columns = br.ReadInt32();

                    m_data = new int[m_rows, m_columns];

                    for (int i = 0; i < m_rows; i++)
                        for (int j = 0; j < m_columns; j++)
                            m_data[i, j] = br.ReadInt32();
                }
            }
            catch (Exception)
            {
                // Any read failure, such as a truncated stream or negative dimensions, leaves an
                // empty 0x0 matrix instead of a partly filled one, and the caller gets false.
                m_rows = 0;
                m_columns = 0;
                m_data = new int[0, 0];

                return false;
            }

            return true;
        }

        public bool ToStream(Stream stream)
        {
            try
            {
                // Writes the layout that FromStream reads back, in little-endian Int32 values;
                // disposing the writer closes the stream.
                using (BinaryWriter wr = new BinaryWriter(stream))
                {
                    wr.Write(m_rows);
                    wr.Write(m_columns);

                    for (int i = 0; i < m_rows; i++)
                        for (int j = 0; j < m_columns; j++)
                            wr.Write(m_data[i, j]);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static MatrixI Transpose(MatrixI m)
        {
            MatrixI mret = new MatrixI(m.Columns, m.Rows);

            for (int i = 0; i < mret.Rows; i++)
                for (int j = 0; j < mret.Columns; j++)
                    mret.Data[i, j] = m.Data[j, i];

            return mret;
        }

        /// <summary>
        /// Adds m2 into m1's existing array without allocating and never reassigns the ref, so
        /// every holder of m1 sees the sums. Mismatched shapes throw before any cell changes.
        /// </summary>
        public static void Add(ref MatrixI m1, MatrixI m2)
        {
            if ((m1.Rows != m2.Rows) || (m1.Columns != m2.Columns))
                throw new ArgumentException();

            for (int i = 0; i < m1.Rows; i++)
                for (int j = 0; j < m1.Columns; j++)
                    m1.Data[i, j] += m2.Data[i, j];
        }

        public static MatrixI Add(MatrixI m1, MatrixI m2)
        {
            if ((m1.Rows != m2.Rows) || (m1.Columns != m2.Columns))
                throw new ArgumentException();

            MatrixI mret = new MatrixI(m1.Rows, m1.Columns);

            for (int i = 0; i < m1.Rows; i++)
                for (int j = 0; j < m1.Columns; j++)
                    mret.Data[i, j] = m1.Data[i, j] + m2.Data[i, j];

            return mret;
        }

        public static MatrixI Multiply(MatrixI m1, MatrixI m2)
        {
            if (m1.Columns != m2.Rows)
                throw new ArgumentException();

            // The result has m1's rows and m2's columns, and each cell is a row of m1 dotted with
            // a column of m2; 2x3 times 3x4 gives 2x4, with three products summed per cell.
            MatrixI mret = new MatrixI(m1.Rows, m2.Columns);

            for (int i = 0; i < mret.Rows; i++)
                for (int j = 0; j < mret.Columns; j++)
                {
                    int sum = 0;
                    for (int k = 0; k < m1.Columns; k++)
                        sum += m1.Data[i, k] * m2.Data[k, j];
                    mret.Data[i, j] = sum;
                }

            return mret;
        }

        public static void Divide(ref MatrixI m, int divide)
        {
            if (divide == 0)
                throw new ArgumentException();

            // Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3.
            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Columns; j++)
                    m.Data[i, j] /= divide;
        }

        public static void Resize(ref MatrixI m, int rows, int columns)
        {
            if (m == null)
                throw new ArgumentException();
            // The same shape returns early, leaving the caller's reference and data untouched.
            if ((m.Rows == rows) && (m.Columns == columns))
                return;

            MatrixI newm;

            if ((rows == 0) || (columns == 0))
            {
                newm = new MatrixI(0, 0);
            }
            else
            {
                newm = new MatrixI(rows, columns);

                // shrow and shcol are the overlap of the old and new shapes; only that top-left
                // block is carried over, and the rest of the new matrix stays zero.
                int shrow = (rows <= m.Rows) ? rows : m.Rows;
                int shcol = (columns <= m.Columns) ? columns : m.Columns;

                // Offsets are in bytes and use each matrix's own column count: shrinking 2x3 to
                // 2x2 copies 8 bytes from offsets 0 and 12 to offsets 0 and 8.
                for (int i = 0; i < shrow; i++)
                    Buffer.BlockCopy(m.Data, i * m.Columns * 4, newm.Data, i * columns * 4, shcol * 4);
            }

            m = null;
            m = newm;
        }

        /// <summary>
        /// Bubble-sorts one column ascending in place while the other columns stay put, so rows
        /// lose their pairing; with zero or one row no comparison runs.
        /// </summary>
        public static void SortColumn(MatrixI m, int column)
        {
            int stop = m.Rows - 1;
            int swapIndex;

            do
            {
                swapIndex = 0;

                for (int i = 0; i < stop; i++)
                {
                    if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                        // swap
                    {
                        int swap = m.Data[i, column];
                        m.Data[i, column] = m.Data[i + 1, column];
                        m.Data[i + 1, column] = swap;
                        swapIndex = i;
                    }
                }

                // Cells after the last swap are already in final order, so the next pass stops
                // there; a pass with no swap, or whose last swap was at index 0, ends the sort.
                stop = swapIndex;
            } while (stop > 0);
        }

        /// <summary>
        /// Sorts the column the same way and records in indices the original row of each sorted
        /// value: [5, 2, 9] becomes [2, 5, 9] with indices [1, 0, 2]. Equal values keep their
        /// order, because only strictly greater neighbours are swapped.
        /// </summary>
        public static void SortColumn(MatrixI m, int column, out int[] indices)
        {
            indices = new int[m.Rows];
            for (int i = 0; i < m.Rows; i++)
                indices[i] = i;

            int stop = m.Rows - 1;
            int swapIndex;

            do
            {
                swapIndex = 0;

                for (int i = 0; i < stop; i++)
                {
                    if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                    // swap
                    {
                        int swap = m.Data[i, column];
                        m.Data[i, column] = m.Data[i + 1, column];
                        m.Data[i + 1, column] = swap;
                        int swapRow = indices[i];
                        indices[i] = indices[i + 1];
                        indices[i + 1] = swapRow;
                        swapIndex = i;
                    }
                }

                stop = swapIndex;
            } while (stop > 0);
        }
    }
}
