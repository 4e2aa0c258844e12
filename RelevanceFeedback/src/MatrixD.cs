/*
 * Holds a dense matrix of doubles as a row count, a column count and a two-dimensional array.
 * FromStream and ToStream read and write the same binary layout. The static helpers either return
 * a new matrix (Transpose, the value-returning Add, Multiply) or change a matrix in place through
 * its Data array or a ref parameter (the ref Add, Divide, Resize, SortColumn). Every helper reads
 * sizes from Rows and Columns, so those must match the array.
 */
using System;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Dense row-major double matrix with the same API and stream layout as the float version.
    /// </summary>
    public class MatrixD : IStorageObject
    {

        private int     m_rows;
        private int     m_columns;
        /// <summary>
        /// Each constructor allocates this array from m_rows and m_columns, and so does FromStream,
        /// so its lengths match those fields; the catch in FromStream resets all three together to
        /// keep that true.
        /// </summary>
        private double[,]  m_data;

        public int      Rows            { get { return m_rows; } }
        public int      Columns         { get { return m_columns; } }
        /// <summary>
        /// Returns the array itself, not a copy, and the static helpers write their results through
        /// it.
        /// </summary>
        public double[,]  Data            { get { return m_data; } }

        public MatrixD(int rows, int columns)
        {
            m_rows      = rows;
            m_columns   = columns;

            m_data      = new double[m_rows, m_columns];
        }

        public MatrixD(MatrixD m)
        {
            m_rows      = m.Rows;
            m_columns   = m.Columns;

            m_data      = new double[m_rows, m_columns];
            // BlockCopy works in bytes, so the length is scaled by sizeof(double); a 2x3 matrix
            // copies 48 bytes.
            Buffer.BlockCopy(m.Data, 0, m_data, 0, m_rows * m_columns * sizeof(double));
        }
        #region IStorageObject methods
        /// <summary>
        /// Layout is Int32 rows, Int32 columns, then doubles in row-major order. On failure the
        /// matrix becomes 0x0; the stream is closed either way.
        /// </summary>
        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // If the stream ends early, ReadInt32 or ReadDouble throws and the catch below
                    // handles it. Disposing the reader also closes the stream passed in.
                    m_rows      = reader.ReadInt32();
             m_columns   = reader.ReadInt32();

             // A negative or oversized count read from the stream makes this allocation throw, and
             // the catch then gives a 0x0 matrix.
             m_data      = new double[m_rows, m_columns];
                    for (int i = 0; i < m_rows; i++)
                    {
                        for (int j = 0; j < m_columns; j++)
                        {
                            m_data[i, j] = reader.ReadDouble();
                        }
                    }
                }
            }
            catch (Exception)
            {
                m_rows = 0;
                m_columns = 0;
                m_data = new double[0, 0];
                return false;
            }

            return true;
        }

    /// <summary>
    /// Writes rows, columns, then every element row by row, which is what FromStream reads back.
    /// Disposing the writer closes the stream. If a write throws, false is returned and the bytes
    /// already written stay in the stream.
    /// </summary>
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
        public static MatrixD Transpose(MatrixD m)
        {
            // The dimensions are swapped: a 2x3 input gives a 3x2 result with ret[2,0] = m[0,2].
            MatrixD ret = new MatrixD(m.Columns, m.Rows);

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
        /// In-place sum into m1; shapes must match or ArgumentException is thrown.
        /// </summary>
        public static void Add(ref MatrixD m1, MatrixD m2)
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
        /// Unlike the ref overload, both inputs are left unchanged and a new matrix holds the sum.
        /// </summary>
        public static MatrixD Add(MatrixD m1, MatrixD m2)
        {
            if (m1.Rows != m2.Rows || m1.Columns != m2.Columns)
            {
                throw new System.ArgumentException();
            }

            MatrixD ret = new MatrixD(m1.Rows, m1.Columns);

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
        /// m1.Columns must equal m2.Rows; the result is m1.Rows by m2.Columns.
        /// </summary>
        public static MatrixD Multiply(MatrixD m1, MatrixD m2)
        {
            if (m1.Columns != m2.Rows)
            {
                throw new System.ArgumentException();
            }

            MatrixD ret = new MatrixD(m1.Rows, m2.Columns);

            for (int x = 0; x < ret.Rows; x++)
            {
                for (int y = 0; y < ret.Columns; y++)
                {
                    // Each entry is the dot product of row x of m1 and column y of m2; [1,2] times
                    // the column [3,4] gives 1*3 + 2*4 = 11.
                    double val = 0;

                    for (int i = 0; i < m1.Columns; i++)
                    {
                        val += m1.Data[x, i] * m2.Data[i, y];
                    }

                    ret.Data[x, y] = val;
                }
            }

            return ret;
        }


        public static void Divide(ref MatrixD m, double divide)
        {
            // Only an exact zero is rejected; a very small nonzero divisor passes and can produce
            // infinities.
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
        /// Keeps the overlapping top-left block and zero-fills the rest; a zero dimension gives
        /// 0x0.
        /// </summary>
        public static void Resize(ref MatrixD m, int rows, int columns)
        {
            if (m == null)
            {
                throw new System.ArgumentException();
            }
            else if (m.Rows == rows && m.Columns == columns)
            {
                // With the same shape m is left as it is, so the caller keeps the original object.
                return;
            }

            MatrixD mtmp;

            // Resizing a 2x2 matrix to 0x5 gives 0x0, not 0x5.
            if (rows == 0 || columns == 0)
            {
                mtmp = new MatrixD(0, 0);
            }
            else
            {
                mtmp = new MatrixD(rows, columns);
                int r, c;
                // r and c are the overlap: resizing 3x4 to 5x2 gives r = 3 and c = 2, and rows 3
                // and 4 stay zero.
                r = rows <= m.Rows ? rows : m.Rows;
                c = columns <= m.Columns ? columns : m.Columns;

                for (int i = 0; i < r; i++)
                {
                    // Byte offsets with the old and new column counts as strides; a row of 3
                    // doubles is 24 bytes.
                    Buffer.BlockCopy(m.Data, i * m.Columns * sizeof(double), mtmp.Data, i * columns * sizeof(double), c * sizeof(double));
                }
            }

            m = null;
            // Only the caller's variable is replaced; any other reference to the old matrix still
            // sees the old data.
            m = mtmp;
        }
        #endregion

        #region Sort methods

        /// <summary>
        /// Ascending bubble sort of one column in place; the last swap bounds the next pass.
        /// </summary>
        public static void SortColumn(MatrixD m, int column)
        {
            // With 0 or 1 rows n is at most 0, so the single pass compares nothing and the loop
            // ends.
            int n = m.Rows - 1;

            do
            {
                int newn = 0;

                for (int i = 0; i < n; i++)
                {
                    // Double.CompareTo places NaN below every number, so NaN values move to the
                    // top. Only a strictly greater value is swapped, so equal values keep their
                    // order.
                    if (m.Data[i, column].CompareTo(m.Data[i + 1, column]) > 0)
                    {
                        double f = m.Data[i, column];
                        m.Data[i, column] = m.Data[i + 1, column];
                        m.Data[i + 1, column] = f;

                        // Positions after i are in final order once the pass ends. For 3,1,2: the
                        // first pass swaps at 0 and 1, giving 1,2,3 with n = 1, and the second
                        // pass finds no swap.
                        newn = i;
                    }
                }

                n = newn;
            }
            while (n > 0);

        }

        /// <summary>
        /// indices[k] gives the original row of the value now at row k.
        /// </summary>
        public static void SortColumn(MatrixD m, int column, out int[] indices)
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
                            double f = m.Data[i, column];
                            m.Data[i, column] = m.Data[i + 1, column];
                            m.Data[i + 1, column] = f;

                            // The indices are swapped in step with the values. A column 5,2,9
                            // becomes 2,5,9 with indices 1,0,2.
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
