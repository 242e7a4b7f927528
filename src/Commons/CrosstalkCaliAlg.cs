/*
 * Removes fluorescence that bleeds from one dye's channel into other channels, modifying the
 * supplied readings in place. For each well that has tasks, it takes the channels of the assay
 * dyes, plus the passive reference dye when no assay dye already uses that channel. It then
 * subtracts from every other such channel an amount derived from the source dye's intensity, its
 * gain ratio and the reading's temperature. Source intensities always come from a deep copy taken
 * before any subtraction, so the order in which channels are corrected does not change the result.
 * Per-dye crosstalk data is cached for the duration of one calibration run.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRaInterface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// 串色校正
    /// </summary>
    public class CrosstalkCaliAlg
    {
        /// <summary>
        /// Set by _Calibrate and read by the helper methods, so _Calibrate must run before any of
        /// them.
        /// </summary>
        private Experiment exper;
        /// <summary>
        /// Cache keyed by dye name; it is replaced on every run, so entries built for a previous
        /// experiment are never reused.
        /// </summary>
        private Dictionary<string, DyeCrosstalkInfo> _crosstalkDyes;
        private CrosstalkGains _crosstalkGains;
        private static ILogger log = LogManager.Default.GetLogger("Analyze");

        /// <summary>
        /// 获取染料的串色信息
        /// </summary>
        /// <param name="dyeCoe"></param>
        /// <returns></returns>
        private DyeCrosstalkInfo GetDyeCrosstalkInfo(DyeCoe dyeCoe)
        {
            // Built lazily once per calibration run, because _Calibrate resets it.
            if (_crosstalkGains == null)
                _crosstalkGains = new CrosstalkGains(exper.Calibration.Crosstalk.Gains);

            // TryGetValue leaves the value null when the dye has no entry yet, which triggers the
            // build below.
            DyeCrosstalkInfo dyeCrosstalk = null;
            _crosstalkDyes.TryGetValue(dyeCoe.DyeName, out dyeCrosstalk);

            if (dyeCrosstalk == null)
            {
                // Dye channels are 1-based while intensity arrays are 0-based, so channel 2 maps
                // to index 1.
                int channelIndex = exper.Dye_Collection.GetChannelByDye(dyeCoe.DyeName) - 1;
                dyeCrosstalk = new DyeCrosstalkInfo(dyeCoe, channelIndex, _crosstalkGains, exper.GainSetting);
                _crosstalkDyes.Add(dyeCoe.DyeName, dyeCrosstalk);
            }

            return dyeCrosstalk;
        }

        /// <summary>
        /// 荧光染料串色校正
        /// </summary>
        /// <param name="flrs">荧光数据</param>
        /// <param name="exper">实验</param>
        /// <param name="canLaping"></param>
        public void Calibrate(IEnumerable<RawFlrData> flrs, Experiment exper, bool canLaping)
        {
            // The public entry point delegates all the work, including resetting the per-run
            // state, to _Calibrate.
            _Calibrate(flrs, exper, canLaping);
        }

        public void _Calibrate(IEnumerable<RawFlrData> flrs, Experiment exper, bool canLaping)
        {
            // Both caches are reset here, so gains and dye data always reflect the experiment
            // passed to this call.
            _crosstalkDyes = new Dictionary<string, DyeCrosstalkInfo>();
            _crosstalkGains = null;
            this.exper = exper;
            var caliSetting = exper.Calibration.Crosstalk;

            // The snapshot keeps the source readings uncorrected. Without it, a channel already
            // reduced as a destination would feed a smaller value into its own bleed into later
            // channels.
            RawFlrData[] oldFlrs = flrs.Select(x => { return x.DeepClone(); }).ToArray();

            Dye passiveReferenceDye = null;
            if (!string.IsNullOrEmpty(exper.Experiment_Property.PassiveReferenceDyeName))
            {
                // First throws when no dye in the collection has the configured reference name.
                passiveReferenceDye = exper.Dye_Collection.First(x => x.Name == exper.Experiment_Property.PassiveReferenceDyeName);
            }

            foreach (Well well in exper.Plate.Wells)
            {
                if (well.Tasks.Count == 0)
                    continue;

                List<Dye> assayDyes = well.Tasks.
                    SelectMany(task => task.Assays.Select(assay => assay.Dye)).ToList();

                if (passiveReferenceDye != null)
                {
                    // The reference dye is appended only when its channel is free, so each channel
                    // is corrected once as a destination.
                    if (!assayDyes.Any(x => x.Channel == passiveReferenceDye.Channel))
                    {
                        assayDyes.Add(passiveReferenceDye);
                    }
                }
                _CalibrateWell(well.WellIndex, assayDyes, oldFlrs, flrs, canLaping);
            }
        }

        private void _CalibrateWell(int wellIndex, IEnumerable<Dye> dyes, RawFlrData[] oldFlrs, IEnumerable<RawFlrData> newFlrs, bool canLaping)
        {
            // Only the channels used by this well's dyes are treated as destinations; all other
            // channels keep their values.
            int[] channelIndexes = dyes.Select(x => x.Channel - 1).ToArray();
            foreach (Dye srcDye in dyes)
            {
                // A dye with no crosstalk coefficients in the calibration contributes no
                // correction.
                DyeCoe dyeCoe = exper.Calibration.Crosstalk.DyeCoes.FirstOrDefault(x => x.DyeName == srcDye.Name);
                if (dyeCoe != null)
                {
                    // The calibration gain table is indexed by the 0-based channel, like the
                    // intensity arrays.
                    byte srcGain = exper.Calibration.Gain.Gains[srcDye.Channel - 1];
                    DyeCrosstalkInfo dyeCrosstalk = GetDyeCrosstalkInfo(dyeCoe);
                    foreach (int destChannelIndex in channelIndexes)
                    {
                        // When CrosstalkFlag is 0, the channel pair with indexes 1 and 2 is not
                        // corrected in either direction; all other pairs still are.
                        if (exper.GainSetting.CrosstalkFlag == 0)
                        {
                            var srcChannel = srcDye.Channel - 1;
                            if ((srcChannel == 1 && destChannelIndex == 2) ||
                                (srcChannel == 2 && destChannelIndex == 1))
                            {
                                continue;
                            }
                        }
                        // A dye never corrects its own channel.
                        if (destChannelIndex == srcDye.Channel - 1)
                            continue;

                        if (log.IsDebugEnabled)
                        {
                            log.Debug("remove crosstalk wellIndex={0},channelIndex={1},crosstalkDye={2}",
                                wellIndex, destChannelIndex, dyeCrosstalk.SrcCoe.DyeName);
                            log.Debug("修正前:{0}", string.Join(",", newFlrs.Select(x => Math.Round(x.Intensities[destChannelIndex][wellIndex], 1))));
                        }

                        byte destGain = exper.Calibration.Gain.Gains[destChannelIndex];
                        int flrIndex = 0;
                        double lastIntensity = 0;
                        bool isLaping = false;
                        // The snapshot is read at the same position as the live sequence, so both
                        // sequences must have the same order and length.
                        foreach (RawFlrData newFlr in newFlrs)
                        {
                            // The snapshot value is rescaled by the gain zoom for this source and
                            // destination gain pair before the crosstalk amount is computed from
                            // it.
                            var srcIntensity = oldFlrs[flrIndex].Intensities[srcDye.Channel - 1][wellIndex] * (dyeCrosstalk.Gains.GetGainZoom(srcDye.Channel - 1, destGain, srcGain, exper.GainSetting));
                            var crosstalkIntensity = dyeCrosstalk.GetCrosstalkIntensity(srcIntensity, destChannelIndex, destGain, newFlr.Temp);
                            newFlr.Intensities[destChannelIndex][wellIndex] -= crosstalkIntensity;

                            // The result is floored at 0.01, so an over-subtraction such as 5.0 -
                            // 7.3 yields 0.01 instead of -2.3.
                            if(newFlr.Intensities[destChannelIndex][wellIndex] < 0.01)
                            {
                                newFlr.Intensities[destChannelIndex][wellIndex] = 0.01;
                            }

                            // With canLaping, a value that drops below the previous corrected
                            // value is raised to match it: 10, 12, 11 becomes 10, 12, 12. Because
                            // lastIntensity starts at 0 and values are at least 0.01, the first
                            // reading is never raised.
                            if (canLaping && lastIntensity > newFlr.Intensities[destChannelIndex][wellIndex])
                            {
                                newFlr.Intensities[destChannelIndex][wellIndex] = lastIntensity;
                                isLaping = true;
                            }
                            lastIntensity = newFlr.Intensities[destChannelIndex][wellIndex];
                            flrIndex++;
                        }

                        // Smoothing runs only when at least one value was raised, and only for
                        // this destination channel of this well.
                        if (isLaping)
                        {
                            ////变通处理，最后2个校正数据一样；需要做平滑处理
                            var flrArr = newFlrs.ToArray();
                            // The array has one extra slot holding a copy of the final value; for
                            // readings a, b, c it becomes [a, b, c, c]. Only the first three
                            // smoothed values are written back.
                            double[] iArr = new double[flrArr.Length + 1];
                            for(int k = 0; k < flrArr.Length; k++)
                            {
                                iArr[k] = flrArr[k].Intensities[destChannelIndex][wellIndex];
                            }
                            iArr[flrArr.Length] = flrArr[flrArr.Length - 1].Intensities[destChannelIndex][wellIndex];
                            iArr = PellaRaAlg.RunSmoothAlg(iArr);
                            for (int k = 0; k < flrArr.Length; k++)
                            {
                                // The smoothed values are rounded by IntensityHelper before they
                                // replace the intensities.
                                flrArr[k].Intensities[destChannelIndex][wellIndex] = IntensityHelper.Round(iArr[k]);
                            }
                        }
                        if (log.IsDebugEnabled)
                            log.Debug("修正后:{0}", string.Join(",", newFlrs.Select(x => Math.Round(x.Intensities[destChannelIndex][wellIndex], 1))));
                    }
                }
            }
        }
    }
}
