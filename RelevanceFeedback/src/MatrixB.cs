/*
 * A rows-by-columns matrix of bytes kept in one rectangular array that callers read and change
 * directly through Data. The static helpers either build a new matrix (Transpose, the returning
 * Add, Multiply) or change the one passed in (the ref Add, Divide, Resize, the sorts). The
 * returning Add and Multiply work their sums out in int and cap them at 255, while the in-place
 * Add stays in byte. Streams hold the row count, the column count and then the cells row by row.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public class MatrixB : IStorageObject
    {
        private int     m_rows;
        private int     m_columns;
        private byte[,]  m_data;
        
        public int      Rows    { get { return m_rows; } }
        public int      Columns { get { return m_columns; } }
        public byte[,]  Data    { get { return m_data; } }

        public MatrixB(int rows, int columns)
        {
            m_rows      = rows;
            m_columns   = columns;

            m_data      = new byte[m_rows, m_columns];
        }

        public MatrixB(MatrixB m)
        {
            m_rows      = m.Rows;
            m_columns   = m.Columns;

            m_data      = new byte[m_rows, m_columns];
            // Buffer.BlockCopy counts bytes, and each cell is one byte, so the element count is
            // the byte count.
            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns);
        }
        #region IStorageObject methods
        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Layout is two Int32 sizes, then rows times columns single bytes in row-major
                    // order, matching ToStream; disposing the reader closes the stream.
                    m_rows      = reader.ReadInt32();
             m_columns   = reader.ReadInt32();

             m_data      = new byte[m_rows, m_columns];
                    for (int i = 0; i < m_rows; i++)
                    {
                        for (int j = 0; j < m_columns; j++)
                        {
                            m_data[i, j] = reader.ReadByte();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any read failure the matrix becomes 0 by 0 instead of keeping a half-filled
                // array.
                m_rows = 0;
                m_columns = 0;
                m_data = new byte[0, 0];
                return false;
            }

            return true;
        }

    public bool ToStream(Stream stream)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(m_rows);
                    writer.Write(m_columns);

                    for (int i = 0; i < m_rows; i++)
                    {
                        for (int j = 0; j < m_columns; j++)
                        {
                            writer.Write(m_data[i, j]);
                        }
                    }
                    
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion
        #region static methods

        public static MatrixB Transpose(MatrixB m)
        {
            // Cell [x, y] of the result is cell [y, x] of the input, so a 2 by 3 matrix becomes 3
            // by 2.
            MatrixB ret = new MatrixB(m.Columns, m.Rows);

            for (int x = 0; x < ret.Rows; x++)
            {
                for (int y = 0; y < ret.Columns; y++)
                {
                    ret.Data[x, y] = m.Data[y, x];
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds m2 into m1 cell by cell with byte arithmetic, so a sum above 255 isn't capped; with
        /// overflow checking off, 200 plus 100 stores 44.
        /// </summary>
        public static void Add(ref MatrixB m1, MatrixB m2)
        {
            if (m1.Rows != m2.Rows || m1.Columns != m2.Columns)
            {
                throw new System.ArgumentException();
            }

            for (int i = 0; i < m1.Rows; i++)
            {
                for (int j = 0; j < m1.Columns; j++)
                {
                    m1.Data[i, j] += m2.Data[i, j];
                }
            }
        }
        /// <summary>
        /// Returns a new matrix whose cells are sums worked out in int and capped at 255; e.g. 200
        /// plus 100 gives 255.
        /// </summary>
        public static MatrixB Add(MatrixB m1, MatrixB m2)
        {
            if (m1.Rows != m2.Rows || m1.Columns != m2.Columns)
            {
                throw new System.ArgumentException();
            }

            MatrixB ret = new MatrixB(m1.Rows, m1.Columns);

            for (int x = 0; x < m1.Rows; x++)
            {
                for (int y = 0; y < m1.Columns; y++)
                {
                    int val = m1.Data[x, y] + m2.Data[x, y];

                    if (val > 255)
                    {
                        ret.Data[x, y] = 255;
                    }
                    else
                    {
                        ret.Data[x, y] = (byte)val;
                    }

                }
            }

            return ret;
        }

        /// <summary>
        /// Row-by-column product accumulated in int, then capped at 255; e.g. row [10, 20] times
        /// column [10, 10] gives 300, stored as 255. Throws when m1's column count differs from
        /// m2's row count.
        /// </summary>
        public static MatrixB Multiply(MatrixB m1, MatrixB m2)
        {
            if (m1.Columns != m2.Rows)
            {
                throw new System.ArgumentException();
            }

            MatrixB ret = new MatrixB(m1.Rows, m2.Columns);

            for (int x = 0; x < ret.Rows; x++)
            {
                for (int y = 0; y < ret.Columns; y++)
                {
                    int val = 0;

                    for (int i = 0; i < m1.Columns; i++)
                    {
                        val += m1.Data[x, i] * m2.Data[i, y];
                    }

                    if (val > 255)
                    {
                        ret.Data[x, y] = 255;
                    }
                    else
                    {
                        ret.Data[x, y] = (byte)val;
                    }

                }
            }

            return ret;
        }


        /// <summary>
        /// Integer division rounds each cell down, e.g. 7 divided by 2 stores 3; a zero divisor
        /// throws before any cell changes.
        /// </summary>
        public static void Divide(ref MatrixB m, byte divide)
        {
            if (divide == 0)
            {
                throw new System.ArgumentException();
            }

            for (int x = 0; x < m.Rows; x++)
            {
                for (int y = 0; y < m.Columns; y++)
                {
                    m.Data[x, y] /= divide;
                }
            }
        }


        /// <summary>
        /// Puts a new matrix of the given size into the caller's variable, holding the overlapping
        /// top-left block of the old cells with the rest zero. A null matrix throws, an unchanged
        /// size returns the same object, and a zero in either size gives 0 by 0.
        /// </summary>
        public static void Resize(ref MatrixB m, int rows, int columns)
        {
            if (m == null)
            {
                throw new System.ArgumentException();
            }
            else if (m.Rows == rows && m.Columns == columns)
            {
                return;
            }

            MatrixB mtmp;

            if (rows == 0 || columns == 0)
            {
                mtmp = new MatrixB(0, 0);
            }
            else
            {
                mtmp = new MatrixB(rows, columns);
                int r, c;
                r = rows <= m.Rows ? rows : m.Rows;
                c = columns <= m.Columns ? columns : m.Columns;

                for (int i = 0; i < r; i++)
                {
                    // Offsets are bytes, which equal element indices here; e.g. 3 by 4 resized to
                    // 2 by 5 copies 4 cells of rows 0 and 1 to offsets 0 and 5, leaving column 4
                    // zero.
                    Buffer.BlockCopy(m.Data, i * m.Columns, mtmp.Data, i * columns, c);
                }
            }

            m = null;
            m = mtmp;
        }
        #endregion

        #region Sort methods

        /// <summary>
        /// Ascending bubble sort of a single column. Only that column's values move, so they no
        /// longer line up with the other columns of their rows. Each pass sets n to the position of
        /// the last swap, since the cells past it are already in place. The loop ends once a pass
        /// makes no swap beyond position 0.
        /// </summary>
        public static void SortColumn(MatrixB m, int column)
        {
            int n = m.Rows - 1;

            do
            {
                int newn = 0;

                for (int i = 0; i < n; i++)
                {
                    if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                    {
                        byte f = m.Data[i, column];
                        m.Data[i, column] = m.Data[i + 1, column];
                        m.Data[i + 1, column] = f;

                        newn = i;
                    }
                }

                n = newn;
            }
            while (n > 0);

        }

        /// <summary>
        /// Same sort, also returning indices where indices[k] is the original row of the value now
        /// in row k; e.g. column [3, 1, 2] becomes [1, 2, 3] with indices [1, 2, 0].
        /// </summary>
        public static void SortColumn(MatrixB m, int column, out int[] indices)
        {
            indices = new int[m.Rows];

            for (int i = 0; i < m.Rows; i++)
            {
                indices[i] = i;
            }

            int n = m.Rows - 1;

            do
            {
                int newn = 0;

                    for (int i = 0; i < n; i++)
                    {
                        if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                        {
                            byte f = m.Data[i, column];
                            m.Data[i, column] = m.Data[i + 1, column];
                            m.Data[i + 1, column] = f;

                            int k = indices[i];
                            indices[i] = indices[i+1];
                            indices[i+1] = k;

                            newn = i;
                        }
                    }

                    n = newn;
            }
            while (n > 0);

        }


       #endregion

    }
}
