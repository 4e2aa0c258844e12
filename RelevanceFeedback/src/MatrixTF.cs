/*
 * A rows-by-columns matrix of booleans with the same stream, transpose, resize and column-sort
 * helpers as the numeric matrices but no arithmetic. Each cell takes one byte on the stream and
 * one byte in the array, which is why the block copies use plain element counts as byte counts.
 * Data returns the live array.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public class MatrixTF : IStorageObject
    {

        private int     m_rows;
        private int     m_columns;
        private bool[,]  m_data;

        public int      Rows            { get { return m_rows; } }
        public int      Columns         { get { return m_columns; } }
        public bool[,]  Data            { get { return m_data; } }

        public MatrixTF(int rows, int columns)
        {
            m_rows = rows;
            m_columns = columns;

            m_data = new bool[m_rows, m_columns];
        }

        public MatrixTF(MatrixTF m)
        {
            m_rows = m.Rows;
            m_columns = m.Columns;

            m_data = new bool[m_rows, m_columns];
            // A bool element takes one byte in the array, so rows times columns is the byte count
            // BlockCopy expects.
            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns);
        }
        #region IStorageObject methods
        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Layout is two Int32 sizes, then one byte per cell row by row, which
                    // BinaryReader turns into false for zero and true otherwise; a failure leaves
                    // a 0 by 0 matrix.
                    m_rows      = reader.ReadInt32();
             m_columns   = reader.ReadInt32();

             m_data      = new bool[m_rows, m_columns];
                    for (int i = 0; i < m_rows; i++)
                    {
                        for (int j = 0; j < m_columns; j++)
                        {
                            m_data[i, j] = reader.ReadBoolean();
                        }
                    }
                }
            }
            catch (Exception)
            {
                m_rows = 0;
                m_columns = 0;
                m_data = new bool[0, 0];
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
                            // BinaryWriter stores each bool as a single byte, 1 for true and 0 for
                            // false.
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

        public static MatrixTF Transpose(MatrixTF m)
        {
            // Swaps the sizes and reads cell [y, x] for result cell [x, y].
            MatrixTF ret = new MatrixTF(m.Columns, m.Rows);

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
        /// Builds a replacement of the new size holding the overlapping top-left cells, the rest
        /// false, and stores it in the caller's variable; an unchanged size keeps the object, and a
        /// zero size gives 0 by 0.
        /// </summary>
        public static void Resize(ref MatrixTF m, int rows, int columns)
        {
            if (m == null)
            {
                throw new System.ArgumentException();
            }
            else if (m.Rows == rows && m.Columns == columns)
            {
                return;
            }

            MatrixTF mtmp;

            if (rows == 0 || columns == 0)
            {
                mtmp = new MatrixTF(0, 0);
            }
            else
            {
                mtmp = new MatrixTF(rows, columns);
                int r, c;
                r = rows <= m.Rows ? rows : m.Rows;
                c = columns <= m.Columns ? columns : m.Columns;

                for (int i = 0; i < r; i++)
                {
                    // Byte offsets equal element indices for bool cells; e.g. 2 by 3 resized to 4
                    // by 2 copies 2 cells of rows 0 and 1, leaving rows 2 and 3 false.
                    Buffer.BlockCopy(m.Data, i * m.Columns, mtmp.Data, i * columns, c);
                }
            }

            m = null;
            m = mtmp;
        }

        #region Sort methods

        /// <summary>
        /// Bubble sort of one column. bool.CompareTo puts false before true, so the column ends
        /// with every false cell above every true cell. Other columns are not moved.
        /// </summary>
        public static void SortColumn(MatrixTF m, int column)
        {
            int n = m.Rows - 1;

            do
            {
                int newn = 0;

                for (int i = 0; i < n; i++)
                {
                    if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                    {
                        bool f = m.Data[i, column];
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
        /// Same sort, with indices[k] giving the original row of the value now in row k; e.g.
        /// [true, false] gives [false, true] and indices [1, 0].
        /// </summary>
        public static void SortColumn(MatrixTF m, int column, out int[] indices)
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
                            bool f = m.Data[i, column];
                            m.Data[i, column] = m.Data[i + 1, column];
                            m.Data[i + 1, column] = f;

                            int k = indices[i];
                            indices[i] = indices[i + 1];
                            indices[i + 1] = k;

                            newn = i;
                        }
                    }

                    n = newn;
            }
            while (n > 0);

        }


       #endregion
        #endregion
    }
}
