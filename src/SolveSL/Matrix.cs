/*
 * Dense matrix of doubles over a 2-D array, with element access and row operations on an instance
 * plus static helpers for arithmetic, transpose, sub-matrix extraction, reduced row-echelon form,
 * null space, rank, determinant, adjugate and inverse. Most static helpers build and return a new
 * matrix, while SetValue, Exchange, Multiple and MultipleAdd change the receiver, and matlab_rref
 * changes the matrix passed to it. matlab_null and Rank are built on matlab_rref and its list of
 * pivot columns. The determinant recurses through minors cut by MartrixDashuyuzishi, and the
 * adjugate reuses it. Inverse runs Gauss-Jordan elimination on a copy, using Pivot, Exchange,
 * Multiple and MultipleAdd.
 */
using System;

namespace SolveSL
{
    /// <summary>
    /// 矩阵类, 矩阵采用类似Java里面的Object, 先new, 再进行赋值
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// 数据存放
        /// </summary>
        private double[,] m_data;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Matrix()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="R">行</param>
        public Matrix(int R)
        {
            // Square R by R storage; the runtime fills it with zeros.
            m_data = new double[R, R];
        }

        /// <summary>
        /// 构造 一个矩阵
        /// </summary>
        /// <param name="R">R:行</param>
        /// <param name="C">C:列</param>
        public Matrix(int R, int C)
        {
            // Elements start at zero; a negative R or C throws when the array is allocated.
            m_data = new double[R, C];
        }

        /// <summary>
        /// 通过一个矩阵构造,拷贝构造
        /// </summary>
        /// <param name="m"></param>
        public Matrix(Matrix m)
        {
            // Elements are copied one by one through the indexer, so later changes to m do not
            // reach this matrix.
            int R = m.Row;
            int C = m.Col;

            m_data = new double[R, C];

            for (int i = 0; i < R; i++)
            {
                for (int j = 0; j < C; j++)
                {
                    m_data[i, j] = m[i, j];
                }
            }
        }

        /// <summary>
        /// 设置矩阵的值
        /// </summary>
        /// <param name="d"></param>
        public void SetValue(double d)
        {
            // Overwrites every element with d.
            for (int i = 0; i < m_data.GetLength(0); i++)
            {
                for (int j = 0; j < m_data.GetLength(1); j++)
                {
                    m_data[i, j] = d;
                }
            }
        }

        /// <summary>
        /// 设置矩阵的某个元素的值
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="col">列</param>
        /// <param name="d">数值</param>
        public void SetValue(int row, int col, double d)
        {
            m_data[row, col] = d;
        }

        /// <summary>
        /// 获取矩阵指定元素的元素值
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="col">列</param>
        /// <returns>元素值</returns>
        public double GetValue(int row, int col)
        {

            return m_data[row, col];
        }

        /// <summary>
        /// 获取矩阵的行
        /// </summary>
        public int Row
        {
            get
            {

                return m_data.GetLength(0);
            }
        }

        /// <summary>
        /// 获取矩阵的列
        /// </summary>
        public int Col
        {
            get
            {

                return m_data.GetLength(1);
            }
        }

        //创建一个索引器，使对象支持数组的[]运算
        public double this[int row, int col]
        {

            get
            {

                return m_data[row, col];
            }
            set
            {

                m_data[row, col] = value;
            }
        }

        /// <summary>
        /// 交换矩阵的两行
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        public Matrix Exchange(int i, int j)
        {
            double temp;
            // Swaps rows i and j in place across all columns and returns this for chaining; i
            // equal to j leaves the matrix unchanged.
            for (int k = 0; k < this.Col; k++)
            {
                temp = m_data[i, k];
                m_data[i, k] = m_data[j, k];
                m_data[j, k] = temp;
            }
            return this;
        }

        /// <summary>
        /// 矩阵乘法运算
        /// </summary>
        /// <param name="index"></param>
        /// <param name="mul"></param>
        /// <returns></returns>
        private Matrix Multiple(int index, double mul)
        {
            // Scales row index in place by mul; Inverse uses it to turn the pivot into 1.
            for (int i = 0; i < this.Col; i++)
            {
                m_data[index, i] *= mul;
            }
            return this;
        }

        /// <summary>
        /// 矩阵乘法加法运算
        /// </summary>
        /// <param name="index"></param>
        /// <param name="src"></param>
        /// <param name="mul"></param>
        /// <returns></returns>
        private Matrix MultipleAdd(int index, int src, double mul)
        {
            // Adds mul times row src to row index in place; if index equals src, each element x
            // becomes x + x * mul.
            for (int i = 0; i < this.Col; i++)
            {
                m_data[index, i] += m_data[src, i] * mul;
            }
            return this;
        }

        /// <summary>
        /// 产生矩阵0
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Matrix MatrixRow(int r)
        {
            // Returns an r by 1 column of zeros.
            Matrix m = new Matrix(r, 1);
            for (int i = 0; i < r; i++)
            {
                m[i, 0] = 0;
            }
            return m;
        }

        /// <summary>
        /// 生成都是0的矩阵
        /// </summary>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static Matrix Matrix0(int r, int c)
        {
            Matrix m = new Matrix(r, c);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                    m[i, j] = 0;
            }
            return m;
        }

        /// <summary>
        /// 两个矩阵相加
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static Matrix MatrixPlus(Matrix lhs, Matrix rhs)
        {
            // Both dimensions are checked before anything is allocated; the sum is elementwise
            // into a new matrix and the inputs are left untouched.
            if (lhs.Row != rhs.Row)
            {
                throw new System.Exception("相加的两个矩阵的行数不等");
            }
            if (lhs.Col != rhs.Col)
            {
                throw new System.Exception("相加的两个矩阵的列数不等");
            }
            int r = lhs.Row;
            int c = lhs.Col;

            Matrix m = new Matrix(r, c);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    m[i, j] = lhs[i, j] + rhs[i, j];
                }
            }
            return m;
        }

        /// <summary>
        /// 两个矩阵相减   
        /// </summary>
        /// <param name="ma"></param>
        /// <param name="mb"></param>
        /// <returns></returns>
        public static Matrix MatrixMinus(Matrix ma, Matrix mb)   //两个矩阵相减   
        {
            if (ma.Row != mb.Row)
            {
                throw new System.Exception("相减的两个矩阵行数不等");
            }
            if (ma.Col != mb.Col)
            {
                throw new System.Exception("相减得两个矩阵列数不等");
            }
            int r = ma.Row;
            int c = ma.Col;
            Matrix m = new Matrix(r, c);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                    m[i, j] = ma[i, j] - mb[i, j];
            }
            return m;
        }

        /// <summary>
        /// 矩阵相乘
        /// </summary>
        /// <param name="ma"></param>
        /// <param name="mb"></param>
        /// <returns></returns>
        public static Matrix MatrixMultiply(Matrix ma, Matrix mb)    //矩阵相乘   
        {
            // Only the inner dimensions must agree; the result is ma.Row by mb.Col, each entry the
            // dot product of a row of ma and a column of mb. Example: 2x3 times 3x4 gives 2x4,
            // each entry summing 3 products.
            if (ma.Col != mb.Row)
            {
                throw new System.Exception("矩阵相乘行列不对称");
            }
            int r = ma.Row;
            int c = ma.Col;
            int cb = mb.Col;
            Matrix m = new Matrix(r, cb);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < cb; j++)
                {
                    double t = 0;
                    for (int k = 0; k < c; k++)
                        t += ma[i, k] * mb[k, j];
                    m[i, j] = t;
                }
            }
            return m;
        }

        /// <summary>
        /// 数字和矩阵的 乘法
        /// </summary>
        /// <param name="d"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Matrix NumMatrix(double d, Matrix m)   //数字和矩阵的乘法
        {
            // Returns a new matrix; m is not scaled in place.
            int r = m.Row;
            int c = m.Col;
            Matrix mm = new Matrix(r, c);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    mm[i, j] = d * m[i, j];
                }
            }
            return mm;
        }

        /// <summary>
        /// 使用1-D的double数组来创建矩阵
        /// </summary>
        /// <param name="A">1-D的double数组</param>
        /// <param name="nrow">矩阵的行数</param>
        /// <param name="ncol">矩阵的列数</param>
        public Matrix(double[] A, int nrow, int ncol)
        {
            // Reads A in row-major order, so element (i, j) comes from A[i * ncol + j]; with nrow
            // 2 and ncol 3, A[4] lands at (1, 1). A needs at least nrow * ncol elements.
            m_data = new double[nrow, ncol];
            for (int i = 0; i < nrow; i++)
            {
                for (int j = 0; j < ncol; j++)
                    m_data[i, j] = A[i * ncol + j];
            }
        }

        /// <summary>
        /// 矩阵转向量
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static double[] MatrixToArray(Matrix A)
        {
            int nrow, ncol;
            double[] result;
            nrow = A.Row;
            ncol = A.Col;
            // Row-major flattening, the reverse of the array constructor: element (i, j) goes to
            // index i * ncol + j.
            result = new double[nrow * ncol];
            for (int i = 0; i <= nrow - 1; i++)
            {
                for (int j = 0; j <= ncol - 1; j++)
                {
                    result[i * ncol + j] = A[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// 创建一个Row*Col的矩阵，矩阵的最大值不超过maxValue,最小值不低于minValue
        /// </summary>
        /// <param name="Row"></param>
        /// <param name="Col"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="seed"></param>
        public Matrix(int Row, int Col, double minValue, double maxValue, int seed)
        {
            m_data = new double[Row, Col];

            // A fixed seed gives the same matrix on every run; NextDouble is in [0, 1), so values
            // lie in [minValue, maxValue) when maxValue exceeds minValue.
            Random rm = new Random(seed);
            for (int i = 0; i < Row; i++)
            {
                for (int j = 0; j < Col; j++)
                {
                    m_data[i, j] = (maxValue - minValue) * rm.NextDouble() + minValue;
                }
            }
        }

        /// <summary>
        /// 返回单位矩阵
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public static Matrix MatrixUnit(int k)
        {
            Matrix m = new Matrix(k, k);
            for (int i = 0; i < k; i++)
            {
                for (int j = 0; j < k; j++)
                {
                    m[i, j] = (i == j) ? 1 : 0;
                }
            }
            return m;
        }

        /// <summary>
        /// 矩阵转置
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Matrix Transpose(Matrix m)
        {
            int R = m.Row;
            int C = m.Col;
            // The result has the dimensions swapped, C by R, with mm[i, j] taken from m[j, i].
            Matrix mm = new Matrix(C, R);
            for (int i = 0; i < C; i++)
            {
                for (int j = 0; j < R; j++)
                {
                    mm[i, j] = m[j, i];
                }
            }
            return mm;
        }

        /// <summary>
        /// 拷贝矩阵的部分元素
        /// </summary>
        /// <param name="A">需要拷贝的矩阵</param>
        /// <param name="rowN">挑选的行</param>
        /// <param name="colN">挑选的列</param>
        /// <returns></returns>
        public static Matrix Part(Matrix A, int[] rowN, int[] colN)
        {
            // Picks the listed rows and columns in the given order, so indices may repeat or be
            // reordered; an index out of range throws.
            Matrix part = new Matrix(rowN.Length, colN.Length);
            for (int i = 0; i < rowN.Length; i++)
            {
                for (int j = 0; j < colN.Length; j++)
                {
                    part[i, j] = A[rowN[i], colN[j]];
                }
            }
            return part;
        }

        /// <summary>
        /// 产生从i位置开始,到j位置结束 的索引,
        /// </summary>
        /// <param name="f">开始的位置（包括该位置）</param>
        /// <param name="t">结束位置（不包含该位置）,小于结束位置</param>
        /// <returns></returns>
        public static int[] FT(int f, int t)
        {
            // Half-open range: FT(2, 5) gives {2, 3, 4}, FT(f, f) gives an empty array, and t
            // below f throws because the array length is negative.
            int[] c = new int[t - f];
            for (int i = f; i < t; i++)
            {
                c[i - f] = i;
            }
            return c;
        }

        /// <summary>
        /// 获取一个向量(一维数组)的最大值和最大值所在的索引
        /// </summary>
        /// <param name="m"></param>
        /// <param name="maxIndex"></param>
        /// <returns></returns>
        public static double ArrayMax(double[] m, out int maxIndex)
        {
            // Strict > keeps the first of equal maxima, so {1, 3, 3} gives 3 at index 1; an empty
            // array throws on m[0].
            maxIndex = 0;
            double max = m[0];
            for (int i = 0; i < m.Length; i++)
            {
                if (m[i] > max)
                {
                    max = m[i];
                    maxIndex = i;
                }
            }
            return max;
        }

        /// <summary>
        /// 拷贝一个矩阵
        /// </summary> 
        /// <param name="m"></param>
        /// <returns></returns>
        public static Matrix MatrixCopy(Matrix m)
        {
            int r = m.Row;
            int c = m.Col;
            Matrix mm = new Matrix(r, c);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    mm[i, j] = m[i, j];
                }
            }
            return mm;
        }

        /// <summary>
        /// 将一个矩阵A和一个列表b先连接起来,ty:计算方式，这个是连接的方式,"r":表示行,"c"：表示列
        /// </summary>
        /// <param name="A"></param>
        /// <param name="b"></param>
        /// <param name="ty"></param>
        /// <returns></returns>
        public static Matrix RCbind(Matrix A, double[] b, string ty)
        {
            int r1 = A.Row;
            int c1 = A.Col;
            Matrix m, mm;
            // ty is lower-cased first; "r" appends b as a new bottom row and needs b.Length equal
            // to the column count, and any other value appends b as a new right column and needs
            // b.Length equal to the row count. Example: a 2x3 matrix with "c" needs b of length 2
            // and gives 2x4.
            if (ty.ToLower() == "r")
            {
                if (c1 != b.Length)
                {
                    throw new System.Exception("维度不匹配，无法进行行连接!");
                }
                m = new Matrix(r1 + 1, c1);
                for (int i = 0; i < r1; i++)
                {
                    for (int j = 0; j < c1; j++)
                    {
                        m[i, j] = A[i, j];
                    }
                }
                for (int k = 0; k < c1; k++)
                {
                    m[r1, k] = b[k];
                }
                return m;
            }
            else
            {
                if (r1 != b.Length)
                {
                    throw new System.Exception("维度不匹配，无法进行列连接!");
                }
                mm = new Matrix(r1, c1 + 1);
                for (int i = 0; i < r1; i++)
                {

                    for (int j = 0; j < c1; j++)
                    {
                        mm[i, j] = A[i, j];
                    }
                }
                for (int k = 0; k < r1; k++)
                {
                    mm[k, c1] = b[k];
                }
                return mm;
            }
        }

        /// <summary>
        /// 化为行最简形
        /// </summary>
        /// <param name="A"></param>
        /// <param name="jb"></param>
        /// <returns></returns>
        public static Matrix matlab_rref(Matrix A, out System.Collections.Generic.List<int> jb)
        {
            // Gauss-Jordan reduction with partial pivoting. For each column it takes the largest
            // absolute entry at or below row i1; if that is within tol, the column is zeroed below
            // and skipped without advancing the row. Otherwise the column goes into jb, the rows
            // are swapped, the pivot row is normalized and the column is cleared in every other
            // row. A is changed in place, and jb ends with the pivot columns in ascending order,
            // its count being the rank.
            int rows, cols;
            rows = A.Row;
            cols = A.Col;
            double[] cc = new double[rows];
            for (int i = 0; i < rows; i++)
            {
                double cc_sum = 0;
                for (int j = 0; j < cols; j++)
                {
                    cc_sum = cc_sum + Math.Abs(A[i, j]);
                }
                cc[i] = cc_sum;
            }
            // Pivot tolerance scales machine epsilon by the larger dimension and the largest row
            // sum of absolute values, so a pivot column whose remaining entries are all at or below
            // it is treated as zero. Example: 3x4 with largest row sum 10 gives 4 * 2.2204e-16 * 10,
            // about 8.9e-15.
            double tol = Math.Max(rows, cols) * 2.2204e-16 * Matrix.ArrayMax(cc, out _);
            int i1 = 0;
            int j1 = 0;
            jb = new System.Collections.Generic.List<int>();
            while (i1 < rows && j1 < cols)
            {
                //找到后面行中绝对值最大的行，用第row行与之交换

                Matrix CC = Matrix.Part(A, Matrix.FT(i1, rows), new int[] { j1 });
                double[] CC_single = new double[CC.Row];
                for (int i = 0; i < CC.Row; i++)
                {
                    CC_single[i] = Math.Abs(CC[i, 0]);
                }
                int index;
                double cc_max = Matrix.ArrayMax(CC_single, out index);
                // Turns the position within the sub-column back into a row of A; ties go to the
                // upper row because ArrayMax keeps the first maximum.
                int p = index + i1;

                if (cc_max <= tol)
                {
                    for (int ii = i1; ii < rows; ii++)
                    {
                        A[ii, j1] = 0;
                    }
                    j1 = j1 + 1;
                }
                else
                {
                    jb.Add(j1);

                    // The snapshot lets both rows be swapped from their original values. Only
                    // columns from j1 on are swapped, since earlier columns are already zero in
                    // rows at or below i1.
                    Matrix A_copy1 = Matrix.MatrixCopy(A);
                    for (int i = j1; i < cols; i++)
                    {
                        A[i1, i] = A_copy1[p, i];
                    }
                    for (int i = j1; i < cols; i++)
                    {
                        A[p, i] = A_copy1[i1, i];
                    }
                    // Dividing from a snapshot keeps the divisor at the original pivot; reading A
                    // directly would see A[i1, j1] become 1 after the first step and leave the
                    // rest of the row undivided.
                    Matrix A_copy2 = Matrix.MatrixCopy(A);
                    for (int j = j1; j < cols; j++)
                    {
                        A[i1, j] = A_copy2[i1, j] / A_copy2[i1, j1];
                    }
                    for (int i = 0; i < rows; i++)
                    {
                        if (i != i1)
                        {
                            // Snapshot per row, so the multiplier A[i, j1] is still the original
                            // after that row's column j1 is cleared on the first inner step.
                            Matrix A_copy3 = Matrix.MatrixCopy(A);
                            for (int j = j1; j < cols; j++)
                            {
                                A[i, j] = A_copy3[i, j] - A_copy3[i, j1] * A_copy3[i1, j];
                            }
                        }
                    }
                    i1 = i1 + 1;
                    j1 = j1 + 1;
                }

            }
            // Returns the same object that was passed in, now reduced.
            return A;
        }

        /// <summary>
        /// 计算矩阵的零空间
        /// </summary>
        /// <param name="A"></param>
        /// <returns></returns>
        public static Matrix matlab_null(Matrix A)
        {
            int cols;
            cols = A.Col;
            //化为行最简形

            System.Collections.Generic.List<int> r1 = new System.Collections.Generic.List<int>();

            // A itself is reduced here, so m and A are the same object and the caller's matrix
            // changes. r1 holds the pivot columns, and f1 collects every other column as a free
            // column.
            Matrix m = matlab_rref(A, out r1);
            int r1_length = r1.Count;

            int[] a = Matrix.FT(0, cols);
            int[] f1 = new int[a.Length - r1_length];
            int f1_t = 0;
            for (int i = 0; i < a.Length; i++)
            {
                if (!r1.Contains(i))
                {
                    f1[f1_t] = a[i];
                    f1_t++;
                }
            }
            // The basis has one column per free variable: identity entries go on the free rows,
            // and the negated reduced entries (pivot rows by free columns) go on the pivot rows.
            // Example: A = [1 2] has pivot {0} and free {1}, giving the column (-2, 1), and A
            // times it is 0.
            Matrix m1 = Matrix.MatrixUnit(cols - r1_length);
            Matrix m2 = Matrix.Matrix0(cols, cols - r1_length);
            // At full column rank there are no free columns, and a cols by 0 matrix is returned.
            if (cols > r1_length) //此时求最小二乘解的时候 系数的自由度大于0
            {
                for (int i = 0; i < f1.Length; i++)
                {
                    for (int j = 0; j < m2.Col; j++)
                    {
                        m2[f1[i], j] = m1[i, j];
                    }
                }
                // Rows of s follow the pivot rows 0 to rank - 1 of the reduced matrix, in the same
                // order as r1, so row i of s goes to variable r1[i].
                Matrix s = NumMatrix(-1.0, Part(m, FT(0, r1_length), f1));
                if (r1_length > 0)  //此时求最小二乘解的时候 系数的自由度大于0
                {
                    for (int i = 0; i < r1.Count; i++)
                    {
                        for (int j = 0; j < m2.Col; j++)
                        {
                            m2[r1[i], j] = s[i, j];
                        }
                    }
                }
            }
            return m2;
        }

        /// <summary>
        /// 计算矩阵的秩
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static int Rank(Matrix m)
        {
            // Works on a copy because matlab_rref changes its argument; the rank is the number of
            // pivots found above the tolerance.
            int r = m.Row;
            int c = m.Col;
            Matrix m1 = new Matrix(r, c);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    m1[i, j] = m[i, j];
                }
            }
            System.Collections.Generic.List<int> jb = new System.Collections.Generic.List<int>();
            Matrix.matlab_rref(m1, out jb);
            return jb.Count;
        }

        /// <summary>
        /// 去掉矩阵的行和列
        /// </summary>
        /// <param name="m">矩阵</param>
        /// <param name="r">需要去除的行</param>
        /// <param name="c">需要去除的列</param>
        /// <returns></returns>
        public static Matrix MartrixDashuyuzishi(Matrix m, int r, int c)
        {
            // Drops row r and column c by copying four blocks (above-left, below-left,
            // above-right, below-right) and shifting indices past the removed row or column down
            // by one. Example: in a 3x3 with r = 1 and c = 0, m[2, 1] goes to m1[1, 0].
            Matrix m1 = new Matrix(m.Row - 1, m.Col - 1);

            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    m1[i, j] = m[i, j];
                }
            }

            for (int i = r + 1; i < m.Row; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    m1[i - 1, j] = m[i, j];
                }
            }

            for (int i = 0; i < r; i++)
            {
                for (int j = c + 1; j < m.Col; j++)
                {
                    m1[i, j - 1] = m[i, j];
                }
            }

            for (int i = r + 1; i < m.Row; i++)
            {
                for (int j = c + 1; j < m.Col; j++)
                {
                    m1[i - 1, j - 1] = m[i, j];
                }
            }

            return m1;
        }

        /// <summary>
        /// 求矩阵的行列式的值
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static double MatrixDeterminent(Matrix m)
        {
            // Laplace expansion along the first row, recursing on each minor, so the cost grows
            // factorially with size. For [[a, b], [c, d]] the loop gives a * det([d]) - b *
            // det([c]) = ad - bc.
            int r = m.Row;
            int c = m.Col;
            double sum = 0;
            if (r != c)
            {
                throw new System.Exception("矩阵行列不相等，无法求行列式");
            }
            if (r == 0)
            {
                // The empty minor of a 1 by 1 matrix, as the adjugate takes it, has determinant 1.
                sum = 1;
            }
            else if (r == 1)
            {
                sum = m[0, 0];
            }
            else
            {
                for (int i = 0; i < r; i++)
                {
                    sum = sum + m[0, i] * Math.Pow(-1, i) * Matrix.MatrixDeterminent(Matrix.MartrixDashuyuzishi(m, 0, i));
                }
            }
            return sum;
        }

        /// <summary>
        /// 求矩阵的伴随矩阵
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Matrix MatrixBansui(Matrix m)
        {
            // The cofactor for (i, j) is written to (j, i), so the result is the transposed
            // cofactor matrix. For [[a, b], [c, d]] this gives [[d, -b], [-c, a]]; a 1x1 matrix
            // gives [1] through the empty-minor case.
            int r = m.Row;
            int c = m.Col;
            Matrix m1 = new Matrix(c, r);
            if (r != c)
            {
                throw new System.Exception("求矩阵伴随矩阵，行列维数不匹配");
            }
            else
            {
                for (int i = 0; i < r; i++)
                {
                    for (int j = 0; j < c; j++)
                    {
                        m1[j, i] = Math.Pow(-1, i + j) * Matrix.MatrixDeterminent(Matrix.MartrixDashuyuzishi(m, i, j));
                    }
                }
            }
            return m1;
        }

        /// <summary>
        /// 向量某个元素至row行(求逆前的准备)
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public int Pivot(int row)
        {
            // Scans column row from the diagonal downward for the largest absolute value and
            // returns its row; strict > keeps the earlier row on ties.
            int replace = row;
            for (int i = row + 1; i < this.Row; i++)
            {
                if (Math.Abs(m_data[i, row]) > Math.Abs(m_data[replace, row]))
                {
                    replace = i;
                }
            }
            return replace;
        }

        /// <summary>
        /// 求矩阵的逆
        /// </summary>
        /// <returns></returns>
        public Matrix Inverse()         //the inverse matrix   
        {
            if (this.Row != this.Col)
            {
                throw new Exception("求逆的矩阵不是方阵");
            }
            // Every row operation is applied to both the copy A and invA, which starts as the
            // identity, so invA becomes the inverse once A is reduced to the identity. A pivot is
            // rejected only if it is exactly zero; no tolerance is used.
            Matrix A = new Matrix(this);
            Matrix invA = Matrix.MatrixUnit(this.Row);
            //找主元
            for (int k = 0; k < this.Row; k++)
            {
                int pivot = A.Pivot(k);
                if (A.m_data[pivot, k] == 0)
                {
                    throw new Exception("求逆的矩阵的行列式的值等于0,");
                }
                if (pivot != k)     //如果主元不位于第k行，就将主元所在的行与第k行交换位置
                {
                    A.Exchange(k, pivot);        //这样做的目的是可以使用高斯消元法计算
                    invA.Exchange(k, pivot);
                }

                // invA must be scaled first: A.Multiple turns A[k, k] into 1, and scaling invA
                // afterwards would divide by 1.
                invA.Multiple(k, 1 / A[k, k]);
                A.Multiple(k, 1 / A[k, k]);
                //将第k列以下的元素消去为0
                for (int j = k + 1; j < this.Row; j++)
                {
                    // alpha is read once before the row operations change A[j, k], and the same
                    // value is applied to both matrices.
                    double alpha = -A[j, k];
                    A.MultipleAdd(j, k, alpha);
                    invA.MultipleAdd(j, k, alpha);
                }
            }

            //将第k列以上的元素消去为0
            for (int k = this.Row - 1; k > 0; k--)
            {
                // After the forward pass A is upper triangular with a unit diagonal, so
                // subtracting multiples of row k clears column k above the diagonal without
                // disturbing earlier columns.
                for (int j = k - 1; j >= 0; j--)
                {
                    double alpha = -A[j, k];
                    A.MultipleAdd(j, k, alpha);
                    invA.MultipleAdd(j, k, alpha);
                }
            }
            return invA;
        }

        /// <summary>
        /// 计算矩阵某行的百分位数
        /// </summary>
        /// <param name="m"></param>
        /// <param name="per"></param>
        /// <returns></returns>
        public static int Quantile(int[] m, double per)
        {
            // Sorts the caller's array in place, so the caller sees the sorted order afterwards;
            // an empty array throws on indexing.
            Array.Sort(m);
            // Index is floor(length * per), e.g. length 10 and per 0.25 gives index 2; per of 1
            // gives the last element.
            return m[Math.Min(m.Length - 1, Convert.ToInt32(Math.Floor(m.Length * per)))];
        }
    }
}
