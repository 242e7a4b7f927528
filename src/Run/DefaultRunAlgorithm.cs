/*
 * Turns a channel's flat raw fluorescence buffer into one intensity per well. The buffer is read
 * as consecutive blocks of AppConsts.RawFlrCount readings, one block per well in order. On
 * instrument version 4 the first two readings are combined directly; otherwise the block goes
 * through the overridable CalculateIntensity.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRaInterface;

namespace PellaRa.LineGene.Algorithms.Run
{
    public class DefaultRunAlgorithm : IRunAlgorithm
    {
        public virtual double[] Execute(RunChannelFlr channelFlr)
        {
            // Integer division, so trailing readings that do not fill a whole block are ignored.
            var wellCount = channelFlr.Flrs.Length / AppConsts.RawFlrCount;

            var fluorescences = new double[wellCount];

            // This buffer is reused and overwritten for each well, so an override that keeps the
            // array will see its contents change.
            var flrs = new double[AppConsts.RawFlrCount];
            for (int idx = 0; idx < wellCount; idx++)
            {
                var offset = idx * AppConsts.RawFlrCount;
                for (int j = 0; j < AppConsts.RawFlrCount; j++)
                {
                    flrs[j] = channelFlr.Flrs[offset + j];
                }

                if (AppConsts.InstrumentVersion == 4)
                {
                    // For example, readings 3 and 512 give 3 × 10000 + 512 = 30512.
                    fluorescences[idx] = flrs[0] * 10000 + flrs[1];
                }
                else
                {
                    fluorescences[idx] = CalculateIntensity(flrs);
                }
            }
            return fluorescences;
        }

        protected virtual double CalculateIntensity(double[] flrs)
        {
            return PellaRaAlg.SampleDataFittingAlg(flrs);
        }
    }
}
