// Stand-in for the instrument maker's native numeric library (PellaRaInterface): melt members; see
// README.md.
using System;
using System.Collections.Generic;

namespace PellaRaInterface
{
    public static partial class PellaRaAlg
    {
        public static void Melting(double[] temp, double[] flu, out double[] newTemp, out double[] newFlu)
        {
            throw new NotImplementedException();
        }

        public static double[] MeltingNormalization(double[] data)
        {
            throw new NotImplementedException();
        }
    }

    public class MultiGaussFitting
    {
        public MultiGaussFitting(double[] x, double[] y, GaussPeakProperty property)
        {
        }

        public static List<int> LocalMaxValueIdOrigin(double[] x, double[] y)
        {
            throw new NotImplementedException();
        }

        public List<int> LocalMaxValueId()
        {
            throw new NotImplementedException();
        }

        public static GaussCoeff CoeffFilter(List<int> ids, GaussPeakProperty property)
        {
            throw new NotImplementedException();
        }

        public double[] MultiGauss(GaussCoeff coeffs)
        {
            throw new NotImplementedException();
        }

        public double[] MeltingStimulate(GaussCoeff coeffs, ref SigmoidCoeffParam sigmoidParams)
        {
            throw new NotImplementedException();
        }

        public double[] MeltingStimPeak(GaussCoeff coeffs, SigmoidCoeffParam sigmoidParams)
        {
            throw new NotImplementedException();
        }
    }
}
