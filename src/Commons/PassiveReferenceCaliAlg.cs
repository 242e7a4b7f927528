/*
 * Normalizes each well's assay channels against the passive reference channel, in place. It first
 * averages the reference over the third to fifth readings of every qualifying well. A well
 * qualifies when it has tasks, its final reference reading is at least 800, and no assay dye uses
 * the reference channel. Each qualifying well's assay values are then divided by that reading's
 * reference value and multiplied by the average. Readings that belong to the first Gel49 stage are
 * left unchanged.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Algorithms.Commons;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// 归一化算法
    /// </summary>
    public class PassiveReferenceCaliAlg
    {
        /// <summary>
        /// 归一化校正
        /// </summary>
        /// <param name="flrs">荧光数据</param>
        /// <param name="exper">实验</param>
        public void Calibrate(IEnumerable<RawFlrData> flrs, Experiment exper)
        {
            // The average reads positions 2 to 4 (Skip 2, Take 3), and the final reading is used
            // as the qualification check, so shorter runs are not normalized at all.
            if (flrs.Count() < 5)
                return;

            int refChannelIndex = exper.Dye_Collection.GetChannelByDye(exper.Experiment_Property.PassiveReferenceDyeName) - 1;

            //获取平均值
            int wellCount = 0;
            double refIntensityAverage = 0;
            foreach (var well in exper.Plate.Wells)
            {
                if (well.Tasks.Count == 0)
                    continue;
                // The qualification uses the last reading; for example, a well ending at a
                // reference value of 750 is excluded from both the average and the correction.
                var finalRefIntensity = flrs.ToArray()[flrs.Count() - 1].Intensities[refChannelIndex][well.WellIndex];
                double minRefIntensity = 800;
                if (finalRefIntensity < minRefIntensity)
                    continue;

                List<Dye> assayDyes = well.Tasks.
                        SelectMany(task => task.Assays.Select(assay => assay.Dye)).ToList();
                if (!assayDyes.Any(x => x.Channel == refChannelIndex+1))
                {
                    wellCount++;
                    // For example, reference readings of 1000, 1010 and 1020 at positions 2 to 4
                    // add 1010 to the sum.
                    refIntensityAverage += flrs.Skip(2).Take(3).Average(x => x.Intensities[refChannelIndex][well.WellIndex]);
                }
            }
            // If no well qualifies, this computes 0/0, which is NaN; NaN fails the greater-than-1
            // check below, so no well is corrected.
            refIntensityAverage = refIntensityAverage / wellCount;

            //偶尔会测到gel49,但gel49在校正阶段(stage=6)Passive数据会为0??.
            //打补丁,3步骤不进行校正.
            short stageIndex = -1;
            bool hasGel49Stage = false;
            foreach (RunStage stage in exper.Run_Program.Stages)
            {
                ++stageIndex;
                if (stage.StageType == RunStageType.Gel49)
                {
                    hasGel49Stage = true;
                    break;
                }
            }

            foreach (var well in exper.Plate.Wells)
            {
                if (well.Tasks.Count == 0)
                    continue;

                var finalRefIntensity = flrs.ToArray()[flrs.Count() - 1].Intensities[refChannelIndex][well.WellIndex];
                double minRefIntensity = 800;
                if (finalRefIntensity < minRefIntensity)
                    continue;

                // Each channel is corrected once, even when several assays use its dye.
                List<Dye> assayDyes = well.Tasks.
                        SelectMany(task => task.Assays.Select(assay => assay.Dye)).DistinctBy(x => x.Channel).ToList();
                // Wells that use the reference channel for an assay are skipped, just as they are
                // excluded from the average.
                if (assayDyes.Any(x => x.Channel == refChannelIndex+1))
                    continue;

                // Written as a negation so that a NaN average also skips the correction.
                if (!(refIntensityAverage > 1))
                {
                    continue;
                }
                foreach (var dye in assayDyes)
                {
                    foreach (RawFlrData flr in flrs)
                    {
                        if (!hasGel49Stage || flr.StageIndex != stageIndex)
                        {
                            // For example, a dye value of 500 with a reference value of 1000 and
                            // an average of 1010 becomes 505. The reference channel is never one
                            // of these dyes' channels, so its values stay intact while the other
                            // channels are divided by them.
                            flr.Intensities[dye.Channel - 1][well.WellIndex] = flr.Intensities[dye.Channel - 1][well.WellIndex] / flr.Intensities[refChannelIndex][well.WellIndex] * refIntensityAverage;
                        }
                    }
                }
            }
        }
    }
}
