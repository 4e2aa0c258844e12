/*
 * Keeps a rectangular ulong matrix with the same operations and stream layout as the int version,
 * but each value is stored and copied as 8 bytes. Transpose, the two-argument Add and Multiply
 * return fresh matrices. The ref forms of Add and Divide write into the shared Data array. Resize
 * swaps in a new matrix through its ref parameter. FromStream and ToStream each close the stream
 * they are given when their reader or writer is disposed.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public class MatrixUL : IStorageObject
    {
        private int m_rows;
        private int m_columns;
        /// <summary>
        /// Its size must match m_rows and m_columns, since the block copies below derive byte
        /// offsets from those counts at 8 bytes per cell.
        /// </summary>
        private ulong[,] m_data;

        public int Rows { get { return m_rows; } }
        public int Columns { get { return m_columns; } }

        public ulong[,] Data { get { return m_data; } }

        public MatrixUL(int rows, int columns)
        {
            m_rows = rows;
            m_columns = columns;
            m_data = new ulong[m_rows, m_columns];
        }

        public MatrixUL(MatrixUL m)
        {
            m_rows = m.Rows;
            m_columns = m.Columns;
            m_data = new ulong[m_rows, m_columns];

            // One copy covers the whole row-major block; a 3x2 matrix moves 48 bytes.
            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns * 8);
        }

        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(stream))
                {
                    m_rows = br.ReadInt32();
                    m_columns = br.ReadInt32();

                    m_data = new ulong[m_rows, m_columns];

                    for(int i = 0 ; i < m_rows ; i++)
                        for (int j = 0; j < m_columns; j++)
                            m_data[i, j] = br.ReadUInt64();
                }
            }
            catch (Exception)
            {
                // On any failure, including a truncated stream or negative counts, the matrix is
                // reset to 0x0 so no half-read data remains, and false is returned.
                m_rows = 0;
                m_columns = 0;
                m_data = new ulong[0, 0];

                return false;
            }

            return true;
        }

        public bool ToStream(Stream stream)
        {
            try
            {
                using (BinaryWriter wr = new BinaryWriter(stream))
                {
                    // Dimensions are written as Int32 and cells as UInt64, matching the reads in
                    // FromStream.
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

        public static MatrixUL Transpose(MatrixUL m)
        {
            MatrixUL mret = new MatrixUL(m.Columns, m.Rows);

            for (int i = 0; i < mret.Rows; i++)
                for (int j = 0; j < mret.Columns; j++)
                    mret.Data[i, j] = m.Data[j, i];

            return mret;
        }

        /// <summary>
        /// Changes m1's own array in place; the ref is never reassigned. A shape mismatch throws
        /// before anything is written.
        /// </summary>
        public static void Add(ref MatrixUL m1, MatrixUL m2)
        {
            if ((m1.Rows != m2.Rows) || (m1.Columns != m2.Columns))
                throw new ArgumentException();

            for (int i = 0; i < m1.Rows; i++)
                for (int j = 0; j < m1.Columns; j++)
                    m1.Data[i, j] += m2.Data[i, j];
        }

        public static MatrixUL Add(MatrixUL m1, MatrixUL m2)
        {
            if ((m1.Rows != m2.Rows) || (m1.Columns != m2.Columns))
                throw new ArgumentException();

            MatrixUL mret = new MatrixUL(m1.Rows, m1.Columns);

            for (int i = 0; i < m1.Rows; i++)
                for (int j = 0; j < m1.Columns; j++)
                    mret.Data[i, j] = m1.Data[i, j] + m2.Data[i, j];

            return mret;
        }

        public static MatrixUL Multiply(MatrixUL m1, MatrixUL m2)
        {
            if (m1.Columns != m2.Rows)
                throw new ArgumentException();

            // Needs m1.Columns equal to m2.Rows; multiplying 1x2 by 2x1 gives a 1x1 matrix holding
            // the two products added together.
            MatrixUL mret = new MatrixUL(m1.Rows, m2.Columns);

            for (int i = 0; i < mret.Rows; i++)
                for (int j = 0; j < mret.Columns; j++)
                {
                    ulong sum = 0;
                    for (int k = 0; k < m1.Columns; k++)
                        sum += m1.Data[i, k] * m2.Data[k, j];
                    mret.Data[i, j] = sum;
                }

            return mret;
        }

        public static void Divide(ref MatrixUL m, ulong divide)
        {
            if (divide == 0)
                throw new ArgumentException();

            // Unsigned division rounds down, so 7 / 2 leaves 3.
            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Columns; j++)
                    m.Data[i, j] /= divide;
        }

        public static void Resize(ref MatrixUL m, int rows, int columns)
        {
            if (m == null)
                throw new ArgumentException();
            // Asking for the current shape returns without allocating.
            if ((m.Rows == rows) && (m.Columns == columns))
                return;

            MatrixUL newm;

            // Either dimension being zero produces an empty 0x0 matrix.
            if ((rows == 0) || (columns == 0))
            {
                newm = new MatrixUL(0, 0);
            }
            else
            {
                newm = new MatrixUL(rows, columns);

                // The overlap of the old and new shapes; cells outside it start at zero in the new
                // matrix.
                int shrow = (rows <= m.Rows) ? rows : m.Rows;
                int shcol = (columns <= m.Columns) ? columns : m.Columns;

                // Growing 2x1 to 2x3 copies 8 bytes per row, from source offsets 0 and 8 to target
                // offsets 0 and 24.
                for (int i = 0; i < shrow; i++)
                    Buffer.BlockCopy(m.Data, i * m.Columns * 8, newm.Data, i * columns * 8, shcol * 8);
            }

            m = null;
            m = newm;
        }

        /// <summary>
        /// In-place ascending bubble sort of a single column; the values in other columns are not
        /// moved with it.
        /// </summary>
        public static void SortColumn(MatrixUL m, int column)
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
                        ulong swap = m.Data[i, column];
                        m.Data[i, column] = m.Data[i + 1, column];
                        m.Data[i + 1, column] = swap;
                        swapIndex = i;
                    }
                }

                // The tail beyond the last swap is sorted, so the next pass ends there; the sort
                // finishes when the last swap was at index 0 or none happened.
                stop = swapIndex;
            } while (stop > 0);
        }

        /// <summary>
        /// Also reports where each sorted value came from: [4, 4, 1] becomes [1, 4, 4] with indices
        /// [2, 0, 1], and the equal 4s keep their original order.
        /// </summary>
        public static void SortColumn(MatrixUL m, int column, out int[] indices)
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
                        ulong swap = m.Data[i, column];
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
