/*
 * Holds a rectangular grid of unsigned 32-bit integers and offers binary save and load plus static
 * helpers for transpose, element-wise add, product, scalar division, resize and single-column
 * sort. Rows, Columns and the array are kept together: the constructors, FromStream and Resize
 * always set all three at once. Data hands out the live array, so callers and the static helpers
 * write into it directly. The ref operations change or replace the caller's matrix, while
 * Transpose, the non-ref Add and Multiply always return a new matrix and leave their inputs
 * untouched.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public class MatrixUI : IStorageObject
    {
        private int m_rows;
        private int m_columns;
        /// <summary>
        /// Row-major storage of m_rows by m_columns values. Buffer.BlockCopy in the copy
        /// constructor and in Resize relies on this layout, at 4 bytes per element.
        /// </summary>
        private uint[,] m_data;

        public int Rows { get { return m_rows; } }
        public int Columns { get { return m_columns; } }

        public uint[,] Data { get { return m_data; } }

        public MatrixUI(int rows, int columns)
        {
            m_rows = rows;
            m_columns = columns;
            m_data = new uint[m_rows, m_columns];
        }

        /// <summary>
        /// Deep copy. The byte count is elements times 4, so a 3x5 source copies 60 bytes, and
        /// later writes to either matrix do not show in the other.
        /// </summary>
        public MatrixUI(MatrixUI m)
        {
            m_rows = m.Rows;
            m_columns = m.Columns;
            m_data = new uint[m_rows, m_columns];

            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns * 4);
        }

        /// <summary>
        /// Reads two Int32 sizes, then rows times columns UInt32 values row by row, the same order
        /// ToStream writes. Disposing the BinaryReader also closes the stream. On any exception,
        /// including a stream that ends early, the matrix becomes 0x0 and false is returned.
        /// </summary>
        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(stream))
                {
                    m_rows = br.ReadInt32();
                    m_columns = br.ReadInt32();

                    m_data = new uint[m_rows, m_columns];

                    for (int i = 0; i < m_rows; i++)
                        for (int j = 0; j < m_columns; j++)
                            m_data[i, j] = br.ReadUInt32();
                }
            }
            catch (Exception)
            {
                m_rows = 0;
                m_columns = 0;
                m_data = new uint[0, 0];

                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes rows, columns, then every value row by row. Like FromStream, it disposes the
        /// writer and with it the stream. It returns false instead of throwing when writing fails.
        /// </summary>
        public bool ToStream(Stream stream)
        {
            try
            {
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

        public static MatrixUI Transpose(MatrixUI m)
        {
            // Dimensions are swapped, and entry (i,j) of the result is entry (j,i) of m, so a 2x3
            // input gives a 3x2 result.
            MatrixUI mret = new MatrixUI(m.Columns, m.Rows);

            for (int i = 0; i < mret.Rows; i++)
                for (int j = 0; j < mret.Columns; j++)
                    mret.Data[i, j] = m.Data[j, i];

            return mret;
        }

        /// <summary>
        /// Adds m2 into m1's own array in place. Both must have the same shape, or
        /// ArgumentException is thrown before anything changes.
        /// </summary>
        public static void Add(ref MatrixUI m1, MatrixUI m2)
        {
            if ((m1.Rows != m2.Rows) || (m1.Columns != m2.Columns))
                throw new ArgumentException();

            for (int i = 0; i < m1.Rows; i++)
                for (int j = 0; j < m1.Columns; j++)
                    m1.Data[i, j] += m2.Data[i, j];
        }

        public static MatrixUI Add(MatrixUI m1, MatrixUI m2)
        {
            if ((m1.Rows != m2.Rows) || (m1.Columns != m2.Columns))
                throw new ArgumentException();

            MatrixUI mret = new MatrixUI(m1.Rows, m1.Columns);

            for (int i = 0; i < m1.Rows; i++)
                for (int j = 0; j < m1.Columns; j++)
                    mret.Data[i, j] = m1.Data[i, j] + m2.Data[i, j];

            return mret;
        }

        /// <summary>
        /// Entry (i,j) is the sum over k of m1 row i times m2 column j, so a 2x3 by 3x4 product is
        /// 2x4. An inner-size mismatch throws ArgumentException.
        /// </summary>
        public static MatrixUI Multiply(MatrixUI m1, MatrixUI m2)
        {
            if (m1.Columns != m2.Rows)
                throw new ArgumentException();

            MatrixUI mret = new MatrixUI(m1.Rows, m2.Columns);

            for (int i = 0; i < mret.Rows; i++)
                for (int j = 0; j < mret.Columns; j++)
                {
                    uint sum = 0;
                    for (int k = 0; k < m1.Columns; k++)
                        sum += m1.Data[i, k] * m2.Data[k, j];
                    mret.Data[i, j] = sum;
                }

            return mret;
        }

        /// <summary>
        /// Integer division of every element, truncating, so 7 divided by 2 leaves 3. A zero
        /// divisor throws ArgumentException before any element changes.
        /// </summary>
        public static void Divide(ref MatrixUI m, uint divide)
        {
            if (divide == 0)
                throw new ArgumentException();

            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Columns; j++)
                    m.Data[i, j] /= divide;
        }

        /// <summary>
        /// Replaces the caller's variable with a matrix of the new shape, keeping the top-left
        /// overlap and zero-filling the rest. An unchanged shape keeps the same object, and a zero
        /// dimension gives 0x0. Other references to the old matrix still see the old one.
        /// </summary>
        public static void Resize(ref MatrixUI m, int rows, int columns)
        {
            if (m == null)
                throw new ArgumentException();
            if ((m.Rows == rows) && (m.Columns == columns))
                return;

            MatrixUI newm;

            if ((rows == 0) || (columns == 0))
            {
                newm = new MatrixUI(0, 0);
            }
            else
            {
                newm = new MatrixUI(rows, columns);

                // shrow and shcol are the overlap. Rows are copied one at a time because old and
                // new rows have different byte strides: growing 2x3 to 3x2 copies row 1 from byte
                // 12 of the old array to byte 8 of the new one, 8 bytes long.
                int shrow = (rows <= m.Rows) ? rows : m.Rows;
                int shcol = (columns <= m.Columns) ? columns : m.Columns;

                for (int i = 0; i < shrow; i++)
                    Buffer.BlockCopy(m.Data, i * m.Columns * 4, newm.Data, i * columns * 4, shcol * 4);
            }

            m = null;
            m = newm;
        }

        /// <summary>
        /// Bubble-sorts only the given column ascending and leaves the other columns in place, so
        /// rows no longer line up afterwards. Each pass ends at the previous pass's last swap,
        /// since everything after it is already ordered. With zero or one row, no pass compares
        /// anything.
        /// </summary>
        public static void SortColumn(MatrixUI m, int column)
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
                        uint swap = m.Data[i, column];
                        m.Data[i, column] = m.Data[i + 1, column];
                        m.Data[i + 1, column] = swap;
                        swapIndex = i;
                    }
                }

                stop = swapIndex;
            } while (stop > 0);
        }

        /// <summary>
        /// Same sort, and it also returns indices, where indices[k] is the original row of the
        /// value now at k. For example, a column of 5, 2, 9 becomes 2, 5, 9 with indices 1, 0, 2.
        /// </summary>
        public static void SortColumn(MatrixUI m, int column, out int[] indices)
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
                        uint swap = m.Data[i, column];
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
