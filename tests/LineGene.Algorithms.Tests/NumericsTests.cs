/*
 * Tests the CSV table reader and writer, the Matrix class and signal and curve helpers directly.
 * Each uses small inputs whose answers can be worked by hand. The CSV test changes the thread
 * culture and creates a temporary directory, and restores both in finally so later tests are
 * unaffected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Algorithms.Core;
using PellaRa.LineGene.Algorithms.Functions;
using PellaRa.LineGene.Models;
using SolveSL;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// J14: CSV tables; J15: matrix algebra; J16: signal and curve helpers.
    /// </summary>
    public class NumericsTests
    {
        [Fact]
        public void CsvTablesAreWrittenAndReadBack()
        {
            // The current culture is saved so the finally block can restore it even if an
            // assertion fails.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // A culture with a decimal comma still writes and reads a dot.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var table = Path.Combine(dir, "table.csv");
                // A list of two three-value arrays is written first; the next call overwrites the
                // same file.
                CSV_RW.ListArraysExportToCsv(new List<double[]> { new[] { 1.5, 2, 3 }, new[] { -4, 5.25, 6 } }, table);
                // Writing again replaces the file.
                CSV_RW.MultiExportToCsv(new double[,] { { 1.5, -4 }, { 2, 5.25 }, { 3, 6 } }, table);
                var column = Path.Combine(dir, "column.csv");
                CSV_RW.ExportToCsv(new[] { 0.1, 0.2, 0.3 }, column);

                Assert.Equal("Column1,Column2", File.ReadLines(table).First());
                Assert.Equal(new double[,] { { 1.5, -4 }, { 2, 5.25 }, { 3, 6 } }, CSV_RW.CsvToMultiArrays(table));
                Assert.Equal(new[] { 0.1, 0.2, 0.3 }, CSV_RW.CsvToArray(column));
                Assert.Equal("1.5,-4", File.ReadLines(table).ElementAt(1));
                // Reading a file that does not exist throws FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => CSV_RW.CsvToMultiArrays(Path.Combine(dir, "missing.csv")));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MatrixOperations()
        {
            // Values fill the matrix row by row: [[2,1,1],[1,3,2],[1,0,0]]. The transpose check
            // below confirms this order. Expanding along the last row gives the determinant 1 *
            // (1*2 - 1*3) = -1.
            var a = new Matrix(new double[] { 2, 1, 1, 1, 3, 2, 1, 0, 0 }, 3, 3);

            // The inverse times the matrix must give the identity to 10 decimal places.
            var identity = Matrix.MatrixMultiply(a.Inverse(), a);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Assert.Equal(i == j ? 1 : 0, identity[i, j], 10);
                }
            }
            Assert.Equal(-1, Matrix.MatrixDeterminent(a), 10);
            Assert.Equal(new double[] { 2, 1, 1, 1, 3, 0, 1, 2, 0 }, Matrix.MatrixToArray(Matrix.Transpose(a)));
            Assert.Equal(3, Matrix.Rank(a));

            // The second row is twice the first, so the rank is 1. The null space has 3 - 1 = 2
            // columns, each mapped to zero by the matrix.
            var singular = new Matrix(new double[] { 1, 2, 3, 2, 4, 6 }, 2, 3);
            Assert.Equal(1, Matrix.Rank(singular));
            var nullSpace = Matrix.matlab_null(new Matrix(singular));
            Assert.Equal(2, nullSpace.Col);
            var product = Matrix.MatrixMultiply(singular, nullSpace);
            Assert.All(Matrix.MatrixToArray(product), x => Assert.Equal(0, x, 10));
            // [[1,2],[2,4]] has determinant 1*4 - 2*2 = 0. Inverse must throw exactly Exception,
            // since Assert.Throws does not accept subtypes.
            Assert.Throws<Exception>(() => new Matrix(new double[] { 1, 2, 2, 4 }, 2, 2).Inverse());

            // With negative entries, rref still scales the leading entry to 1: [[-1,-2],[-2,-4]]
            // reduces to [[1,2],[0,0]], leaving one null-space column.
            var negative = new Matrix(new double[] { -1, -2, -2, -4 }, 2, 2);
            Assert.Equal(1, Matrix.Rank(negative));
            Assert.Equal(new double[] { 1, 2, 0, 0 }, Matrix.MatrixToArray(Matrix.matlab_rref(new Matrix(negative), out _)));
            var negativeNull = Matrix.matlab_null(new Matrix(negative));
            Assert.Equal(1, negativeNull.Col);
            Assert.All(Matrix.MatrixToArray(Matrix.MatrixMultiply(negative, negativeNull)), x => Assert.Equal(0, x, 10));

            // The input is unsorted 1 to 10. The 0.25 quantile is expected to be 3 and the 1
            // quantile the maximum, 10.
            Assert.Equal(3, Matrix.Quantile(new[] { 9, 1, 8, 2, 7, 3, 6, 4, 5, 10 }, 0.25));
            Assert.Equal(10, Matrix.Quantile(new[] { 9, 1, 8, 2, 7, 3, 6, 4, 5, 10 }, 1));
        }

        [Fact]
        public void SignalAndCurveHelpers()
        {
            var calc = new CommonCaculator();
            // A line of slope 3. The kernel {1,0,-1} spans two samples, so each difference is 3 *
            // 2 = 6.
            var line = Enumerable.Range(0, 12).Select(x => 3f * x).ToArray();
            Assert.All(calc.diff1D(new float[] { 1, 0, -1 }, line), x => Assert.Equal(6f, x, 3));
            var constant = Enumerable.Repeat(5f, 12).ToArray();
            // A constant 5 comes back as 5, not 5 * (1+2+1) = 20, so the kernel {1,2,1} is scaled
            // by its sum.
            Assert.All(calc.fir1D(new float[] { 1, 2, 1 }, constant), x => Assert.Equal(5f, x, 4));
            // A sine with a period of 20 samples, shifted half a sample. sin(0.95π) > 0 and
            // sin(1.05π) < 0, so the sign changes between samples 9 and 10, 19 and 20, and 29 and
            // 30. The reported index is the one before each change.
            var wave = Enumerable.Range(0, 40).Select(x => (float)Math.Sin((x + 0.5) * Math.PI / 10)).ToArray();
            Assert.Equal(new[] { 9, 19, 29 }, calc.ZeroXing(wave, 0, 39));
            Assert.Empty(calc.ZeroXing(constant, 0, 11));
            // For 8 in {1,4,9,16}, the expected index 2 points at 9.
            Assert.Equal(2, calc.GetIndex(new float[] { 1, 4, 9, 16 }, 8));

            // The output is 41 values from 0.01 to 10.01, a step of (10.01 - 0.01) / 40 = 0.25.
            var beautified = NumericsMethods.QuanBeautify(new double[] { -2, -1, 0, 3, 8 }, false);
            Assert.Equal(41, beautified.Length);
            Assert.Equal(0.01, beautified.Min(), 10);
            Assert.Equal(10.01, beautified.Last(), 10);

            var curve = new FittedCurve { CurveType = CurveType.RFU, Coefficients = new double[] { 20, -0.5, 100, 900, 2, 1 } };
            Assert.Equal(540, new FittedCurveFunction(curve).GetY(20), 10);

            // The three points lie exactly on y = 2x + 1, so the slope is 2, the intercept 1 and
            // the correlation 1.
            var fit = LinearLeastSquareMethod.Fitting(new[] { new PointF(0, 1), new PointF(1, 3), new PointF(2, 5) });
            Assert.Equal(2f, fit.Slope, 5);
            Assert.Equal(1f, fit.Intercept, 5);
            Assert.Equal(1f, fit.r, 5);

            // 0.4 comes back as 1 and 12.3456 as 12.35.
            Assert.Equal(new[] { 1, 12.35 }, new[] { IntensityHelper.Round(0.4), IntensityHelper.Round(12.3456) });
        }
    }
}
