/*
 * Prepares an intensity curve for display. QuanBeautify resamples it onto a finer grid through
 * ChaZhi, optionally smooths the result in place, and then shifts it so that no value stays
 * negative. The helpers change the array they are given, but ChaZhi returns a new one, so the
 * caller's input is never altered.
 */
using System.Linq;
using PellaRaInterface;
using PellaRa.LineGene.Algorithms.Core;
using PellaRa.LineGene.Algorithms.Commons;
namespace PellaRa.LineGene.Algorithms.Core
{
    public static class NumericsMethods
    {
        /// <summary>
        /// Places the samples at x = 1..n, as cycle numbers, and then cubic-interpolates them onto
        /// the grid built by PellaRaAlg.InterpolationX with the given factor.
        /// </summary>
        public static double[] ChaZhi(double[] intensities, int chazhibeishu = 10)
        {
            int nLength = intensities.Length;
            double[] x1 = new double[nLength];
            for (int i = 0; i < nLength; i++)
            {
                x1[i] = i + 1;
            }
            double[] x2 = PellaRaAlg.InterpolationX(x1, chazhibeishu);
            return PellaRaAlg.CubicInterpolation(x1, intensities, x2);
        }

        /// <summary>
        /// Smooths in place by copying PellaRaAlg.SuperSmoothAlg's result, computed with 3, back
        /// over the input array.
        /// </summary>
        public static void _SupsmoFitting(double[] intensities, double span = 0.1)
        {
            double[] result = PellaRaAlg.SuperSmoothAlg(intensities, 3);
            for (int i = 0; i < intensities.Length; i++)
            {
                intensities[i] = result[i];
            }
        }

        /// <summary>
        /// Shifts the whole curve up only when its minimum is negative, so the new minimum is
        /// exactly pad: with minimum −2 and pad 0.01 every value gains 2.01.
        /// </summary>
        public static void MinIntenPad(double[] intensities, double pad)
        {
            int intensityLength = intensities.Length;
            double minValue = intensities.Min();
            if (minValue < 0.0)
            {
                minValue = -minValue + pad;
                for (int i = 0; i < intensityLength; i++)
                {
                    intensities[i] = intensities[i] + minValue;
                }
            }
        }

        public static double[] QuanBeautify(double[] inten, bool is_beautify)
        {
            // m is the interpolation factor handed to ChaZhi.
            int m = 10;
            double[] intensities = ChaZhi(inten, m);
            if (is_beautify)
            {
                _SupsmoFitting(intensities, 0.1);
            }

            MinIntenPad(intensities, 0.01);
            return intensities;
        }
    }

}
