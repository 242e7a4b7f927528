// Stand-in for the instrument maker's native numeric library (PellaRaInterface): melt members; see
// README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRaInterface
{
    public static partial class PellaRaAlg
    {
        /// <summary>
        /// The melt derivative -dF/dT on the input's temperature points: central differences
        /// (one-sided at the two ends), which also hold for uneven temperature steps.
        /// </summary>
        public static void Melting(double[] temp, double[] flu, out double[] newTemp, out double[] newFlu)
        {
            int n = temp.Length;
            newTemp = temp.ToArray();
            newFlu = new double[n];
            for (int i = 0; n > 1 && i < n; i++)
            {
                int lo = Math.Max(0, i - 1);
                int hi = Math.Min(n - 1, i + 1);
                newFlu[i] = -(flu[hi] - flu[lo]) / (temp[hi] - temp[lo]);
            }
        }

        /// <summary>
        /// The curve divided by its maximum, so that its highest point is 1 (unchanged when the
        /// maximum is not positive).
        /// </summary>
        public static double[] MeltingNormalization(double[] data)
        {
            double max = data.Length == 0 ? 0 : data.Max();
            return max > 0 ? data.Select(v => v / max).ToArray() : data.ToArray();
        }
    }

    /// <summary>
    /// Melt peaks of a normalised derivative curve y(x): local maxima, a Gaussian fitted to each
    /// peak, and the curve rebuilt from the peaks either as Gaussians or as modelled melting
    /// transitions.
    /// </summary>
    public class MultiGaussFitting
    {
        private readonly double[] _x;

        private readonly double[] _y;

        /// <summary>
        /// The limits are applied by CoeffFilter, which is given them again.
        /// </summary>
        public MultiGaussFitting(double[] x, double[] y, GaussPeakProperty property)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Local maxima of y: points higher than the one before and not lower than the one after
        /// (so a flat top counts once); the two end points are never peaks.
        /// </summary>
        public static List<int> LocalMaxValueIdOrigin(double[] x, double[] y)
        {
            return FindLocalMaxima(x, y);
        }

        public GaussPeakCandidates LocalMaxValueId()
        {
            return FindLocalMaxima(_x, _y);
        }

        /// <summary>
        /// Fits a Gaussian to each candidate by nonlinear least squares (Levenberg-Marquardt) over
        /// the whole peak, from its top down to the minimum on either side (where the curve turns
        /// up to a neighbouring peak or the curve ends), starting from the top and the half-height
        /// width. Keeps the peaks whose height, width (4 Sigma, see GaussPeakProperty), fit
        /// quality (R² over the peak) and centre (within the curve) meet the limits; of two peaks
        /// closer than MinDistanceBetweenPeak the lower is dropped. The peaks are listed highest
        /// first.
        /// </summary>
        public static GaussCoeff CoeffFilter(GaussPeakCandidates ids, GaussPeakProperty property)
        {
            double[] x = ids.X;
            double[] y = ids.Y;
            var fitted = new List<(double A, double Mu, double Sigma)>();
            foreach (int top in ids)
            {
                double height = y[top];
                if (height < property.MinPeakHeight)
                {
                    continue;
                }
                int from = DownhillEnd(y, top, -1, double.NegativeInfinity);
                int to = DownhillEnd(y, top, 1, double.NegativeInfinity);
                if (to - from < 2)
                {
                    continue;
                }
                double halfWidth = x[DownhillEnd(y, top, 1, height / 2)] - x[DownhillEnd(y, top, -1, height / 2)];
                double[] px = x.Skip(from).Take(to - from + 1).ToArray();
                double[] py = y.Skip(from).Take(to - from + 1).ToArray();
                var fit = PellaRaAlg.FitLeastSquares((p, t) => Gauss(p[0], p[1], p[2], t), px, py,
                    new[] { height, x[top], Math.Max(halfWidth / 2.355, Math.Abs(px[1] - px[0])) },
                    new[] { 0.0, x[0], 1e-6 },
                    new[] { 10 * height, x[x.Length - 1], x[x.Length - 1] - x[0] }, 200);
                double a = fit[0], mu = fit[1], sigma = fit[2];

                double mean = py.Average();
                double ssTot = py.Sum(v => (v - mean) * (v - mean));
                double ssRes = px.Select((t, i) => py[i] - Gauss(a, mu, sigma, t)).Sum(r => r * r);
                double rSquared = ssTot > 0 ? 1 - ssRes / ssTot : 0;
                double width = 4 * sigma;
                if (a >= property.MinPeakHeight && width >= property.MinPeakWidth && width <= property.MaxPeakWidth
                    && rSquared >= property.PeakQuality && mu > x[0] && mu < x[x.Length - 1])
                {
                    fitted.Add((a, mu, sigma));
                }
            }

            var coeffs = new GaussCoeff();
            foreach (var peak in fitted.OrderByDescending(p => p.A))
            {
                if (coeffs.Mu.All(mu => Math.Abs(mu - peak.Mu) >= property.MinDistanceBetweenPeak))
                {
                    coeffs.A.Add(peak.A);
                    coeffs.Mu.Add(peak.Mu);
                    coeffs.Sigma.Add(peak.Sigma);
                }
            }
            return coeffs;
        }

        /// <summary>
        /// The sum of the Gaussian peaks on x.
        /// </summary>
        public double[] MultiGauss(GaussCoeff coeffs)
        {
            return _x.Select(t => Enumerable.Range(0, coeffs.Mu.Count).Sum(i => Gauss(coeffs.A[i], coeffs.Mu[i], coeffs.Sigma[i], t))).ToArray();
        }

        /// <summary>
        /// Models each peak as the derivative of a melting transition at its Mu, the fraction
        /// still double-stranded falling as the generalised logistic 1 / (1 + e^(beta (T - Mu)))^Cm,
        /// with height N times the peak's A; fits N, Cm and beta to y by nonlinear least squares
        /// (Levenberg-Marquardt) from the values passed in, writes them back and returns the model
        /// on x.
        /// </summary>
        public double[] MeltingStimulate(GaussCoeff coeffs, ref SigmoidCoeffParam sigmoidParams)
        {
            if (coeffs.Mu.Count > 0)
            {
                var fit = PellaRaAlg.FitLeastSquares((p, t) => Transitions(coeffs, p[0], p[1], p[2], t), _x, _y,
                    new[] { sigmoidParams.N, sigmoidParams.Cm, sigmoidParams.beta },
                    new[] { 1e-6, 0.05, 0.05 },
                    new[] { 1e3, 20.0, 50.0 }, 200);
                sigmoidParams.N = fit[0];
                sigmoidParams.Cm = fit[1];
                sigmoidParams.beta = fit[2];
            }
            var model = sigmoidParams;
            return _x.Select(t => Transitions(coeffs, model.N, model.Cm, model.beta, t)).ToArray();
        }

        /// <summary>
        /// The modelled derivative of MeltingStimulate at each peak's Mu.
        /// </summary>
        public double[] MeltingStimPeak(GaussCoeff coeffs, SigmoidCoeffParam sigmoidParams)
        {
            return coeffs.Mu.Select(mu => Transitions(coeffs, sigmoidParams.N, sigmoidParams.Cm, sigmoidParams.beta, mu)).ToArray();
        }

        private static GaussPeakCandidates FindLocalMaxima(double[] x, double[] y)
        {
            var ids = new GaussPeakCandidates(x, y);
            for (int i = 1; i < y.Length - 1; i++)
            {
                if (y[i] > y[i - 1] && y[i] >= y[i + 1])
                {
                    ids.Add(i);
                }
            }
            return ids;
        }

        /// <summary>
        /// The last index reached walking from top in the direction dir while the point left
        /// behind is above level and the curve does not rise again by more than 5% of the peak's
        /// height above the lowest point passed (so noise ripples do not end the peak, a valley
        /// before another peak does).
        /// </summary>
        private static int DownhillEnd(double[] y, int top, int dir, double level)
        {
            double tolerance = 0.05 * y[top];
            double lowest = y[top];
            int i = top;
            while (i + dir >= 0 && i + dir < y.Length && y[i] > level && y[i + dir] <= lowest + tolerance)
            {
                i += dir;
                lowest = Math.Min(lowest, y[i]);
            }
            return i;
        }

        private static double Gauss(double a, double mu, double sigma, double t)
        {
            double u = (t - mu) / sigma;
            return a * Math.Exp(-u * u / 2);
        }

        /// <summary>
        /// Sum over the peaks of N·A·4·Cm·e^u / (1 + e^u)^(Cm + 1), u = beta (T - Mu): the
        /// derivative of the generalised logistic, scaled so that with Cm 1 it is N·A at Mu.
        /// </summary>
        private static double Transitions(GaussCoeff coeffs, double n, double cm, double beta, double t)
        {
            double sum = 0;
            for (int i = 0; i < coeffs.Mu.Count; i++)
            {
                double u = Math.Min(beta * (t - coeffs.Mu[i]), 50);
                sum += n * coeffs.A[i] * 4 * cm * Math.Exp(u - (cm + 1) * Math.Log(1 + Math.Exp(u)));
            }
            return sum;
        }
    }
}
