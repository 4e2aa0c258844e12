/*
 * The same rows-by-columns matrix and helpers as the byte version, holding float cells. As a
 * result, the returning Add and Multiply keep plain float results with no cap, and Divide takes a
 * float divisor. Streams hold the row and column counts as Int32 followed by each cell as a
 * four-byte float, row by row. Data exposes the live array, so changes made through it alter the
 * matrix.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public class MatrixF : IStorageObject
    {
        private int     m_rows;
        private int     m_columns;
        private float[,]  m_data;

        public int      Rows            { get { return m_rows; } }
        public int      Columns         { get { return m_columns; } }
        public float[,]  Data            { get { return m_data; } }

        public MatrixF(int rows, int columns)
        {
            m_rows      = rows;
            m_columns   = columns;

            m_data      = new float[m_rows, m_columns];
        }

        public MatrixF(MatrixF m)
        {
            m_rows      = m.Rows;
            m_columns   = m.Columns;

            m_data      = new float[m_rows, m_columns];
            // BlockCopy counts bytes, so the element count is scaled by sizeof(float), which is 4;
            // a 2 by 3 matrix copies 24 bytes.
            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns * sizeof(float));
        }
        #region IStorageObject methods
        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Reads the layout ToStream writes; a short or bad stream throws into the
                    // catch, which leaves a 0 by 0 matrix. Disposing the reader closes the stream.
                    m_rows      = reader.ReadInt32();
             m_columns   = reader.ReadInt32();

             m_data      = new float[m_rows, m_columns];
                    for (int i = 0; i < m_rows; i++)
                    {
                        for (int j = 0; j < m_columns; j++)
                        {
                            m_data[i, j] = reader.ReadSingle();
                        }
                    }
                }
            }
            catch (Exception)
            {
                m_rows = 0;
                m_columns = 0;
                m_data = new float[0, 0];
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
        /// <summary>
        /// Swaps the sizes and fills result cell [x, y] from input cell [y, x].
        /// </summary>
        public static MatrixF Transpose(MatrixF m)
        {
            MatrixF ret = new MatrixF(m.Columns, m.Rows);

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
        /// Adds m2 into m1 cell by cell; the caller's reference is kept and only its cells change.
        /// </summary>
        public static void Add(ref MatrixF m1, MatrixF m2)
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
        /// Returns a new matrix of cell-wise sums; unlike the byte version, nothing is capped.
        /// </summary>
        public static MatrixF Add(MatrixF m1, MatrixF m2)
        {
            if (m1.Rows != m2.Rows || m1.Columns != m2.Columns)
            {
                throw new System.ArgumentException();
            }

            MatrixF ret = new MatrixF(m1.Rows, m1.Columns);

            for (int x = 0; x < m1.Rows; x++)
            {
                for (int y = 0; y < m1.Columns; y++)
                {
                    ret.Data[x, y] = m1.Data[x, y] + m2.Data[x, y];
                }
            }

            return ret;
        }

        /// <summary>
        /// Row-by-column product in float; throws when m1's column count differs from m2's row
        /// count, e.g. 2 by 3 times 3 by 4 gives 2 by 4.
        /// </summary>
        public static MatrixF Multiply(MatrixF m1, MatrixF m2)
        {
            if (m1.Columns != m2.Rows)
            {
                throw new System.ArgumentException();
            }

            MatrixF ret = new MatrixF(m1.Rows, m2.Columns);

            for (int x = 0; x < ret.Rows; x++)
            {
                for (int y = 0; y < ret.Columns; y++)
                {
                    float val = 0;

                    for (int i = 0; i < m1.Columns; i++)
                    {
                        val += m1.Data[x, i] * m2.Data[i, y];
                    }

                    ret.Data[x, y] = val;
                }
            }

            return ret;
        }


        /// <summary>
        /// Divides every cell in place; only a divisor equal to zero is refused, and since -0
        /// equals 0 it is refused too.
        /// </summary>
        public static void Divide(ref MatrixF m, float divide)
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
        /// Puts a new matrix of the given size into the caller's variable, keeping the overlapping
        /// top-left block with zeros elsewhere; an equal size returns the same object, and a zero
        /// size gives 0 by 0.
        /// </summary>
        public static void Resize(ref MatrixF m, int rows, int columns)
        {
            if (m == null)
            {
                throw new System.ArgumentException();
            }
            else if (m.Rows == rows && m.Columns == columns)
            {
                return;
            }

            MatrixF mtmp;

            if (rows == 0 || columns == 0)
            {
                mtmp = new MatrixF(0, 0);
            }
            else
            {
                mtmp = new MatrixF(rows, columns);
                int r, c;
                r = rows <= m.Rows ? rows : m.Rows;
                c = columns <= m.Columns ? columns : m.Columns;

                for (int i = 0; i < r; i++)
                {
                    // Offsets and length are in bytes, so each is scaled by sizeof(float); e.g. 3
                    // by 4 resized to 2 by 5 copies row 1 from byte 16 to byte 20, 16 bytes long.
                    Buffer.BlockCopy(m.Data, i * m.Columns * sizeof(float), mtmp.Data, i * columns * sizeof(float), c * sizeof(float));
                }
            }

            m = null;
            m = mtmp;
        }
        #endregion

        #region Sort methods

        /// <summary>
        /// Ascending bubble sort of one column only, leaving other columns in place.
        /// float.CompareTo ranks NaN below every number, so NaN cells move to the top. Each pass
        /// shrinks n to the last swap position.
        /// </summary>
        public static void SortColumn(MatrixF m, int column)
        {
            int n = m.Rows - 1;

            do
            {
                int newn = 0;

                for (int i = 0; i < n; i++)
                {
                    if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                    {
                        float f = m.Data[i, column];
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
        /// Also reports, for each sorted row k, the original row its value came from; e.g. [0.5,
        /// 0.2] sorts to [0.2, 0.5] with indices [1, 0].
        /// </summary>
        public static void SortColumn(MatrixF m, int column, out int[] indices)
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
                            float f = m.Data[i, column];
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
