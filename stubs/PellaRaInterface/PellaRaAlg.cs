// Stand-in for the instrument maker's native numeric library (PellaRaInterface). It is written from
// the library's calls and computes on the data it is given; see README.md.
using System;
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace PellaRaInterface
{
    /// <summary>
    /// Entry points of the numeric library. The Ct, melt and RQ members are in the other
    /// PellaRaAlg files.
    /// </summary>
    public static partial class PellaRaAlg
    {
        public static string Version()
        {
            return "PellaRaInterface stand-in " + typeof(PellaRaAlg).Assembly.GetName().Version;
        }

        /// <summary>
        /// start, start + step, ... (count values).
        /// </summary>
        public static double[] Increasing(int start, int step, int count)
        {
            return Enumerable.Range(0, count).Select(i => (double)(start + i * step)).ToArray();
        }

        /// <summary>
        /// Running-lines smoother: each point becomes the value at that point of the least-squares
        /// line through the span points centred on it (the window is shifted inward at the ends).
        /// </summary>
        public static double[] SuperSmoothAlg(double[] y, int span)
        {
            int n = y.Length;
            int width = Math.Max(1, Math.Min(span, n));
            var result = new double[n];
            for (int i = 0; i < n; i++)
            {
                int from = Math.Max(0, Math.Min(i - width / 2, n - width));
                double intercept, slope;
                FitLine(y, from + 1, from + width, out intercept, out slope);
                result[i] = intercept + slope * (i + 1);
            }
            return result;
        }

        /// <summary>
        /// Least-squares line through the points start..end of y (1-based, x = position, on a curve
        /// the cycle number); returns the SD of its residuals.
        /// </summary>
        private static double FitLine(double[] y, int start, int end, out double intercept, out double slope)
        {
            int count = end - start + 1;
            double mx = 0, my = 0, sxx = 0, sxy = 0;
            for (int c = start; c <= end; c++)
            {
                mx += c;
                my += y[c - 1];
            }
            mx /= count;
            my /= count;
            for (int c = start; c <= end; c++)
            {
                sxx += (c - mx) * (c - mx);
                sxy += (c - mx) * (y[c - 1] - my);
            }
            slope = sxx == 0 ? 0 : sxy / sxx;
            intercept = my - slope * mx;
            double ss = 0;
            for (int c = start; c <= end; c++)
            {
                double r = y[c - 1] - (intercept + slope * c);
                ss += r * r;
            }
            return count > 2 ? Math.Sqrt(ss / (count - 2)) : 0;
        }

        /// <summary>
        /// Nonlinear least squares of model(p, x) to y within the bounds, from start (moved inside
        /// them): MathNet's Levenberg-Marquardt with numerical derivatives.
        /// </summary>
        internal static double[] FitLeastSquares(Func<Vector<double>, double, double> model, double[] x, double[] y,
            double[] start, double[] lower, double[] upper, int maximumIterations)
        {
            var objective = ObjectiveFunction.NonlinearModel(model, Vector<double>.Build.DenseOfArray(x), Vector<double>.Build.DenseOfArray(y));
            var minimizer = new LevenbergMarquardtMinimizer(maximumIterations: maximumIterations);
            var startPoint = start.Select((v, i) => Math.Min(Math.Max(v, lower[i]), upper[i])).ToArray();
            var result = minimizer.FindMinimum(objective, Vector<double>.Build.DenseOfArray(startPoint),
                Vector<double>.Build.DenseOfArray(lower), Vector<double>.Build.DenseOfArray(upper));
            return result.MinimizingPoint.ToArray();
        }

        /// <summary>
        /// Light running smoother: running medians of three, then a 1/4, 1/2, 1/4 weighted mean
        /// (hanning); the end points are kept.
        /// </summary>
        public static double[] RunSmoothAlg(double[] y)
        {
            int n = y.Length;
            var medians = y.ToArray();
            for (int i = 1; i < n - 1; i++)
            {
                medians[i] = Math.Max(Math.Min(y[i - 1], y[i]), Math.Min(Math.Max(y[i - 1], y[i]), y[i + 1]));
            }
            var result = medians.ToArray();
            for (int i = 1; i < n - 1; i++)
            {
                result[i] = (medians[i - 1] + 2 * medians[i] + medians[i + 1]) / 4;
            }
            return result;
        }

        /// <summary>
        /// The grid from x[0] to x[n-1] with factor points per unit step of x.
        /// </summary>
        public static double[] InterpolationX(double[] x, int factor)
        {
            double first = x[0];
            int count = (int)Math.Round((x[x.Length - 1] - first) * factor) + 1;
            return Enumerable.Range(0, count).Select(i => first + (double)i / factor).ToArray();
        }

        /// <summary>
        /// Natural cubic spline through (x, y), evaluated at x2.
        /// </summary>
        public static double[] CubicInterpolation(double[] x, double[] y, double[] x2)
        {
            var spline = CubicSpline.InterpolateNatural(x, y);
            return x2.Select(spline.Interpolate).ToArray();
        }

        /// <summary>
        /// One intensity from the raw samples of one reading: the mean of the samples left after
        /// dropping the lowest and the highest quarter.
        /// </summary>
        public static double SampleDataFittingAlg(double[] samples)
        {
            var sorted = samples.OrderBy(x => x).ToArray();
            int drop = sorted.Length / 4;
            return sorted.Skip(drop).Take(sorted.Length - 2 * drop).Average();
        }
    }
}
