// Stand-in for the instrument maker's native numeric library (PellaRaInterface): Ct members; see
// README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;

namespace PellaRaInterface
{
    public static partial class PellaRaAlg
    {
        /// <summary>
        /// The automatic Linreg threshold is this many baseline noise SDs (of the smoothed curves the
        /// library passes in): high enough that the error of the extended baseline moves Ct little,
        /// low enough to stay in the exponential phase of real curves.
        /// </summary>
        private const double ThresholdFold = 40;

        /// <summary>
        /// A curve must rise this many baseline noise SDs above its baseline to count as amplified.
        /// </summary>
        private const double NoiseFold = 10;

        /// <summary>
        /// A take-off starts with three rising readings each more than this many SDs (of a reading
        /// about the extended baseline line) above that line.
        /// </summary>
        private const double TakeOffFold = 5;

        /// <summary>
        /// Automatic baselines start at this cycle (the first cycles are often unsettled).
        /// </summary>
        private const int FirstBaselineCycle = 3;

        /// <summary>
        /// The fewest cycles of an automatic baseline.
        /// </summary>
        private const int MinBaselineLength = 6;

        /// <summary>
        /// Per well: Linreg keeps a manual baseline (Startpoint..Endpoint inside the curve) or finds
        /// one (FindBaseline) and writes it back; Sigmod fits the six-coefficient curve by
        /// Levenberg-Marquardt least squares and keeps its amplification part (a = c = 0) and Cy0.
        /// Returns ThresholdFold times the baseline noise (Linreg), or the mean height of the amplified
        /// wells' fitted curves at their maximum second derivative (Sigmod; the noise rule when no
        /// well amplified).
        /// </summary>
        public static double CalcThresholdAlg(ref FittingResult[] fitResults, double[] data, int wellCount, int cycleCount)
        {
            double noise = BaselineNoise(data, wellCount, cycleCount);
            var heights = new List<double>();
            for (int i = 0; i < wellCount; i++)
            {
                double[] y = WellCurve(data, i, cycleCount);
                int start = fitResults[i].Startpoint, end = fitResults[i].Endpoint;
                bool manual = fitResults[i].Method == (short)FitMethod.Linreg && start >= 1 && end > start && end <= cycleCount;
                bool amplified = false;
                if (!manual)
                {
                    amplified = FindBaseline(y, noise, out start, out end);
                }
                fitResults[i].Startpoint = (short)start;
                fitResults[i].Endpoint = (short)end;
                if (fitResults[i].Method == (short)FitMethod.Sigmod)
                {
                    double intercept, slope;
                    FitLine(y, start, end, out intercept, out slope);
                    fitResults[i].SigmoidCoeff = amplified ? FitSigmoid(y, intercept, slope) : null;
                    if (fitResults[i].SigmoidCoeff == null)
                    {
                        // No amplification: a curve of zero height, which never reaches a threshold.
                        fitResults[i].SigmoidCoeff = new double[] { cycleCount, -1, 0, 0, 0, 1 };
                        fitResults[i].Cy0 = double.NaN;
                        continue;
                    }
                    double height, cy0;
                    CurvePoints(fitResults[i].SigmoidCoeff, cycleCount, out height, out cy0);
                    fitResults[i].Cy0 = cy0;
                    heights.Add(height);
                }
            }
            return heights.Count > 0 ? heights.Average() : ThresholdFold * noise;
        }

        /// <summary>
        /// Per well, the cycle where the amplification part of its fitted curve reaches the threshold,
        /// solved in closed form; NaN when the curve's height stays at or below the threshold.
        /// </summary>
        public static double[] SigmoidBatchCalculateCt(FittingResult[] fitResults, double threshold)
        {
            var cts = new double[fitResults.Length];
            for (int i = 0; i < fitResults.Length; i++)
            {
                double[] p = fitResults[i].SigmoidCoeff;
                cts[i] = double.NaN;
                if (p == null)
                {
                    continue;
                }
                double height = p[3] - p[2], level = threshold - p[2];
                if (level > 0 && height > level && p[1] != 0)
                {
                    // height / (1 + e^(k(x - xm)))^v = level
                    cts[i] = p[0] + Math.Log(Math.Pow(height / level, 1 / p[5]) - 1) / p[1];
                }
            }
            return cts;
        }

        /// <summary>
        /// The six-coefficient curve (xm, k, a, b, c, v) at each x:
        /// (b - a) / (1 + e^(k(x - xm)))^v + a + c·x.
        /// </summary>
        public static double[] SigmoidF(double[] coeff, double[] x)
        {
            return x.Select(t => Sigmoid(coeff, t)).ToArray();
        }

        /// <summary>
        /// Subtracts from each well the least-squares line through its baseline cycles
        /// (Startpoint..Endpoint; found as in CalcThresholdAlg when not set), fluData[cycle, well];
        /// Ct is the first upward crossing of the threshold from the baseline start on, linearly
        /// interpolated between cycles, NaN when there is none.
        /// </summary>
        public static double[] LinearBatchCalculateCt(ref FittingResult[] fitResults, double threshold, double[] data, int wellCount, int cycleCount, out double[,] fluData)
        {
            fluData = new double[cycleCount, wellCount];
            var cts = new double[wellCount];
            double noise = double.NaN;
            for (int i = 0; i < wellCount; i++)
            {
                double[] y = WellCurve(data, i, cycleCount);
                int start = fitResults[i].Startpoint, end = fitResults[i].Endpoint;
                if (!(start >= 1 && end > start && end <= cycleCount))
                {
                    if (double.IsNaN(noise))
                    {
                        noise = BaselineNoise(data, wellCount, cycleCount);
                    }
                    FindBaseline(y, noise, out start, out end);
                    fitResults[i].Startpoint = (short)start;
                    fitResults[i].Endpoint = (short)end;
                }
                double intercept, slope;
                FitLine(y, start, end, out intercept, out slope);
                var f = new double[cycleCount];
                for (int j = 0; j < cycleCount; j++)
                {
                    f[j] = y[j] - (intercept + slope * (j + 1));
                    fluData[j, i] = f[j];
                }
                cts[i] = Crossing(f, threshold, Math.Max(1, start - 1), double.NaN);
            }
            return cts;
        }

        private static double[] WellCurve(double[] data, int well, int cycleCount)
        {
            var y = new double[cycleCount];
            Array.Copy(data, well * cycleCount, y, 0, cycleCount);
            return y;
        }

        /// <summary>
        /// The baseline noise SD of the plate: the residual SD of the lines through the wells'
        /// baselines, pooled over the wells, never below 0.05% of the median baseline level (the
        /// resolution of the readings), so noise-free data still gets a usable noise. The baselines
        /// are found twice, first with the median noise of the wells' first MinBaselineLength
        /// baseline cycles (a line through so few smoothed readings understates it), then with the
        /// pooled noise of the baselines found.
        /// </summary>
        private static double BaselineNoise(double[] data, int wellCount, int cycleCount)
        {
            double noise = 0;
            for (int pass = 0; pass < 3; pass++)
            {
                var sds = new List<double>();
                var levels = new List<double>();
                double squares = 0, freedom = 0;
                for (int i = 0; i < wellCount; i++)
                {
                    double[] y = WellCurve(data, i, cycleCount);
                    int start = FirstCycle(cycleCount), end = Math.Min(cycleCount, start + MinBaselineLength - 1);
                    if (pass > 0)
                    {
                        FindBaseline(y, noise, out start, out end);
                    }
                    double intercept, slope;
                    double sd = FitLine(y, start, end, out intercept, out slope);
                    sds.Add(sd);
                    squares += sd * sd * Math.Max(0, end - start - 1);
                    freedom += Math.Max(0, end - start - 1);
                    levels.Add(Math.Abs(intercept + slope * (start + end) / 2.0));
                }
                if (sds.Count == 0)
                {
                    return 0;
                }
                noise = Math.Max(pass == 0 || freedom == 0 ? sds.Median() : Math.Sqrt(squares / freedom), 5e-4 * levels.Median());
            }
            return noise;
        }

        private static int FirstCycle(int cycleCount)
        {
            return cycleCount >= FirstBaselineCycle + MinBaselineLength + 3 ? FirstBaselineCycle : 1;
        }

        /// <summary>
        /// Automatic baseline: from FirstBaselineCycle (cycle 1 for short runs), the line through a
        /// growing window of cycles (at least MinBaselineLength) is extended until the next three
        /// readings rise above it ever faster, each by more than TakeOffFold SDs, the third at least
        /// twice the first, and three readings later the rise is at least three times the third's
        /// (the take-off); the baseline then ends two cycles before the window's end. Returns
        /// whether the well amplified: a take-off was found and the last reading is NoiseFold noise
        /// SDs above the baseline; otherwise the baseline is the whole curve from its start.
        /// </summary>
        private static bool FindBaseline(double[] y, double noise, out int start, out int end)
        {
            int n = y.Length;
            start = FirstCycle(n);
            end = n;
            for (int last = start + MinBaselineLength - 1; last + 3 <= n; last++)
            {
                double intercept, slope;
                FitLine(y, start, last, out intercept, out slope);
                int count = last - start + 1;
                double mean = (start + last) / 2.0, sxx = count * (count * count - 1) / 12.0;
                var rises = new double[3];
                bool takeOff = true;
                for (int k = 0; k < 3 && takeOff; k++)
                {
                    int c = last + 1 + k;
                    rises[k] = y[c - 1] - (intercept + slope * c);
                    // The SD of a reading about the line extended this far.
                    double sd = noise * Math.Sqrt(1 + 1.0 / count + (c - mean) * (c - mean) / sxx);
                    takeOff = rises[k] > TakeOffFold * sd && (k == 0 || rises[k] > rises[k - 1]);
                }
                // An amplification grows faster and faster, at least doubling over the three
                // readings; a wrong slope of the line, or a bend in the drift, only makes them grow
                // in a straight line.
                takeOff = takeOff && rises[2] >= 2 * rises[0] && rises[2] - rises[1] > rises[1] - rises[0];
                // And it goes on growing: three readings later it is at least three times as high
                // (a slow wave of noise that the line did not follow stalls).
                int later = last + 6;
                if (takeOff && later <= n && y[later - 1] - (intercept + slope * later) < 3 * rises[2])
                {
                    continue;
                }
                if (takeOff)
                {
                    int baselineEnd = Math.Max(start + 2, last - 2);
                    FitLine(y, start, baselineEnd, out intercept, out slope);
                    if (y[n - 1] - (intercept + slope * n) >= NoiseFold * noise)
                    {
                        end = baselineEnd;
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        private static double Sigmoid(double[] p, double x)
        {
            return (p[3] - p[2]) / Math.Pow(1 + Math.Exp(p[1] * (x - p[0])), p[5]) + p[2] + p[4] * x;
        }

        /// <summary>
        /// Fits (xm, k, a, b, c, v) to the curve at cycles 1..n by Levenberg-Marquardt, started from the
        /// baseline line and the half-height and quarter-height crossings of the rise above it;
        /// returns the amplification part (xm, k, 0, b - a, 0, v), or null when the fit gives no rise.
        /// </summary>
        private static double[] FitSigmoid(double[] y, double intercept, double slope)
        {
            int n = y.Length;
            var rise = y.Select((v, j) => v - (intercept + slope * (j + 1))).ToArray();
            double height = rise.Max();
            double x25 = Crossing(rise, height / 4, 1, n / 2.0), x50 = Crossing(rise, height / 2, 1, n / 2.0), x75 = Crossing(rise, height * 3 / 4, 1, n / 2.0);
            double k = x75 > x25 ? -2 * Math.Log(3) / (x75 - x25) : -1;
            double span = Math.Max(y.Max() - y.Min(), 1);
            var lower = new[] { 1.0 - n, -20, y.Min() - span, y.Min() - span, -span, 0.05 };
            var upper = new[] { 2.0 * n, -0.01, y.Max() + span, y.Max() + 10 * span, span, 20 };
            var guess = new[] { x50, k, intercept, intercept + height, slope, 1 }
                .Select((v, i) => Math.Min(Math.Max(v, lower[i] + 1e-6), upper[i] - 1e-6)).ToArray();

            var x = Enumerable.Range(1, n).Select(c => (double)c).ToArray();
            double[] fit;
            try
            {
                fit = FitLeastSquares((p, t) => Sigmoid(p.ToArray(), t), x, y, guess, lower, upper, 500);
            }
            catch (Exception)
            {
                fit = guess;
            }
            if (fit.Any(double.IsNaN) || fit[3] - fit[2] <= 0)
            {
                return null;
            }
            return new[] { fit[0], fit[1], 0, fit[3] - fit[2], 0, fit[5] };
        }

        /// <summary>
        /// Fractional cycle (1-based; index j is cycle j + 1) where the series first rises to the
        /// level, looking from index from on and interpolating linearly; none when it never does.
        /// </summary>
        private static double Crossing(double[] r, double level, int from, double none)
        {
            for (int j = from; j < r.Length; j++)
            {
                if (r[j - 1] < level && r[j] >= level)
                {
                    return j + (level - r[j - 1]) / (r[j] - r[j - 1]);
                }
            }
            return none;
        }

        /// <summary>
        /// On a 0.01-cycle grid over cycles 1..n: the curve's height at its maximum second derivative,
        /// and Cy0, where the tangent at its inflection (maximum slope) meets zero.
        /// </summary>
        private static void CurvePoints(double[] p, int n, out double height, out double cy0)
        {
            const double step = 0.01;
            double best2 = double.NegativeInfinity, best1 = double.NegativeInfinity;
            height = 0;
            cy0 = double.NaN;
            for (double x = 1; x <= n; x += step)
            {
                double y0 = Sigmoid(p, x - step), y1 = Sigmoid(p, x), y2 = Sigmoid(p, x + step);
                double d1 = (y2 - y0) / (2 * step), d2 = (y2 - 2 * y1 + y0) / (step * step);
                if (d2 > best2)
                {
                    best2 = d2;
                    height = y1;
                }
                if (d1 > best1)
                {
                    best1 = d1;
                    cy0 = d1 > 0 ? x - y1 / d1 : double.NaN;
                }
            }
        }
    }
}
