/*
 * Scales each well's intensities by that well's calibration proportion, dividing every valid
 * channel of every reading in place. Wells with a proportion below 0.1 are left unchanged.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Algorithms.Commons;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// 归一化算法
    /// </summary>
    public class FlrProportionCaliAlg
    {
        /// <summary>
        /// 归一化校正
        /// </summary>
        /// <param name="flrs">荧光数据</param>
        /// <param name="exper">实验</param>
        public void Calibrate(IEnumerable<RawFlrData> flrs, Experiment exper)
        {
            for (int wellIndex = 0; wellIndex < exper.GetWellCount(); ++wellIndex)
            {
                // A well with a proportion below 0.1 keeps its raw values.
                var proportion = exper.Calibration.FlrProportion.Proportions[wellIndex];
                // For example, a proportion of 0.8 turns an intensity of 400 into 500.
                if (proportion < 0.1) continue;
                foreach (RawFlrData flr in flrs)
                {
                    // Only channels below the experiment's valid channel count are scaled; higher
                    // channels keep their raw values.
                    for (byte channel = 0; channel < exper.GetValidChannelCount(); ++channel)
                    {
                        flr.Intensities[channel][wellIndex] /= proportion;
                    }
                }
            }
        }
    }
}
