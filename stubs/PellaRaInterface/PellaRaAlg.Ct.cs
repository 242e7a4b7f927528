// Stand-in for the instrument maker's native numeric library (PellaRaInterface): Ct members; see
// README.md.
using System;

namespace PellaRaInterface
{
    public static partial class PellaRaAlg
    {
        public static double CalcThresholdAlg(ref FittingResult[] fitResults, double[] data, int wellCount, int cycleCount)
        {
            throw new NotImplementedException();
        }

        public static double[] SigmoidBatchCalculateCt(FittingResult[] fitResults, double threshold)
        {
            throw new NotImplementedException();
        }

        public static double[] SigmoidF(double[] coeff, double[] x)
        {
            throw new NotImplementedException();
        }

        public static double[] LinearBatchCalculateCt(ref FittingResult[] fitResults, double threshold, double[] data, int wellCount, int cycleCount, out double[,] fluData)
        {
            throw new NotImplementedException();
        }
    }
}
