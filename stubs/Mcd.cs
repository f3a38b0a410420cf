// Stand-in for the math program's values (namespace Mcd): the host that loads Elveno owns the real ones.
// Only the members that Elveno calls, each doing its work on plain managed data.
using System;

namespace Mcd
{
    // Units of a value; Elveno only hands them on.
    public class Dim
    {
    }

    public abstract class DimVal
    {
        // Non-zero for a real number.
        public virtual int IsReal
        {
            get { return 0; }
        }

        // The text of a string value, else null.
        public virtual string IsString
        {
            get { return null; }
        }

        public virtual double asReal()
        {
            throw new InvalidOperationException("not a real number");
        }

        // True for a whole real number, stored through ret when it isn't null.
        public virtual unsafe bool isInt(int* ret)
        {
            return false;
        }
    }

    public struct NumData
    {
        public double rp;
        public double ip;
    }

    public class NumVal : DimVal
    {
        public NumData Data;
        public readonly Dim Units;

        public NumVal()
        {
        }

        public NumVal(double re, double im)
        {
            this.Data.rp = re;
            this.Data.ip = im;
        }

        public NumVal(double re, double im, Dim d) : this(re, im)
        {
            this.Units = d;
        }

        public override int IsReal
        {
            get { return this.Data.ip == 0.0 ? 1 : 0; }
        }

        public override double asReal()
        {
            return this.Data.rp;
        }

        public override unsafe bool isInt(int* ret)
        {
            double d = this.Data.rp;
            if (this.Data.ip != 0.0 || d != Math.Floor(d) || d < int.MinValue || d > int.MaxValue)
                return false;
            if (ret != null)
                *ret = (int)d;
            return true;
        }
    }

    public class StrVal : DimVal
    {
        private readonly string m_text;

        public StrVal(string text)
        {
            this.m_text = text;
        }

        public override string IsString
        {
            get { return this.m_text; }
        }
    }

    // A matrix of cells: numbers, or any other values (the user-function registry holds strings and functions).
    public class MatVal : DimVal
    {
        private object[,] m_cells;
        private int m_rows;
        private int m_cols;

        // Column-major numbers, im null when real, ld the column stride.
        public MatVal(double[] re, double[] im, int rows, int cols, int ld)
        {
            this.m_cells = new object[rows, cols];
            this.m_rows = rows;
            this.m_cols = cols;
            for (int j = 0; j < cols; j++)
                for (int i = 0; i < rows; i++)
                    this.m_cells[i, j] = new NumVal(re[j * ld + i], im == null ? 0.0 : im[j * ld + i]);
        }

        private MatVal(int capacity)
        {
            this.m_cells = new object[capacity, 0];
        }

        public int Rows
        {
            get { return this.m_rows; }
        }

        public int Cols
        {
            get { return this.m_cols; }
        }

        public bool IsUniformScalar
        {
            get { return this.All(false); }
        }

        public bool IsRealMatrix
        {
            get { return this.All(true); }
        }

        private bool All(bool real)
        {
            for (int i = 0; i < this.m_rows; i++)
                for (int j = 0; j < this.m_cols; j++)
                {
                    NumVal n = this.get_ptrs_2(i, j) as NumVal;
                    if (n == null || (real && n.Data.ip != 0.0))
                        return false;
                }
            return true;
        }

        // Empty, with room for n rows.
        public static MatVal reserve(int n)
        {
            return new MatVal(n);
        }

        // Grows so that (r, c) lies inside; new cells read as 0.
        public void extend_2(int r, int c)
        {
            int rows = Math.Max(this.m_rows, r + 1);
            int cols = Math.Max(this.m_cols, c + 1);
            if (rows > this.m_cells.GetLength(0) || cols > this.m_cells.GetLength(1))
            {
                object[,] cells = new object[Math.Max(rows, 2 * this.m_cells.GetLength(0)), cols];
                for (int i = 0; i < this.m_rows; i++)
                    for (int j = 0; j < this.m_cols; j++)
                        cells[i, j] = this.m_cells[i, j];
                this.m_cells = cells;
            }
            this.m_rows = rows;
            this.m_cols = cols;
        }

        public void set_ptrs_2(int r, int c, object value)
        {
            this.m_cells[r, c] = value;
        }

        public object get_ptrs_2(int r, int c)
        {
            return this.m_cells[r, c] ?? new NumVal();
        }
    }
}
