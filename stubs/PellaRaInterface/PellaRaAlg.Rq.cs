// Stand-in for the instrument maker's native numeric library (PellaRaInterface): relative
// quantification members; see README.md.
using System;

namespace PellaRaInterface
{
    public static partial class PellaRaAlg
    {
        public static double[] CalcSdAlg(RqSetting setting, double[] data)
        {
            throw new NotImplementedException();
        }

        public static RqResult CalcRqAlg(RqSetting setting, double[] sampleValues, double referenceValue)
        {
            throw new NotImplementedException();
        }
    }
}
