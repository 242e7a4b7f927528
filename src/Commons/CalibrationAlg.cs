/*
 * Produces calibrated per-cycle fluorescence for an experiment. Calibrate picks deep-cloned raw
 * cycles: all of them, or only the stages used by quantification or melt analysis. For All and
 * Quan it rebuilds each dye channel's Intensities from RawIntensities by repairing and smoothing
 * the series. It then runs crosstalk, fluorescence-proportion and passive-reference calibration in
 * that order on the same list of clones, so each step sees the previous step's in-place changes.
 * At the end the IsCalibrated flags are reset, and only if a calibration step ran are low values
 * flagged per channel and passed through IntensityHelper.GetValidIntensity.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.Core;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public class CalibrationAlg
    {
        private static ILogger log = LogManager.Default.GetLogger("Analyze");
        private double[,] _baselines;

        private void RemoveBaseline(IEnumerable<RawFlrData> flrs, Experiment exper)
        {
            _baselines = new double[exper.GetValidChannelCount(), exper.GetWellCount()];
            for (int iChannel = 0; iChannel < exper.GetValidChannelCount(); iChannel++)
            {
                for (int iWell = 0; iWell < exper.GetWellCount(); iWell++)
                {
                    _baselines[iChannel, iWell] = flrs.Min(x => x.Intensities[iChannel][iWell]);
                }
            }
            foreach (var flr in flrs)
            {
                for (int i = 0; i < exper.GetValidChannelCount(); i++)
                {
                    for (int j = 0; j < exper.GetWellCount(); j++)
                    {
                        flr.Intensities[i][j] -= _baselines[i, j];
                    }
                }
            }
        }

        private void AddBaseline(IEnumerable<RawFlrData> flrs, Experiment exper)
        {
            foreach (var flr in flrs)
            {
                for (int i = 0; i < exper.GetValidChannelCount(); i++)
                {
                    for (int j = 0; j < exper.GetWellCount(); j++)
                    {
                        flr.Intensities[i][j] += _baselines[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Repairs the start and end of one channel's cycle series in place and replaces values at
        /// or below 1. Arrays shorter than 3 are left untouched.
        /// </summary>
        private static void RawIntenPreProcess(double[] intensities)
        {
            int leng = intensities.Length;
            if (leng >= 5)
            {
                // Runs when the steps i1→i2 and i2→i3 share a sign. If the first step i0→i1 is
                // larger or points the other way, the start is re-extended backward. Example: 100,
                // 120, 122, 126 gives steps 2 and 4; the first step of 20 is larger, and 2 < 4, so
                // i0 becomes 120 - 2 = 118. A product of exactly zero (a flat step) matches
                // neither branch and leaves the start as is.
                if ((intensities[3] - intensities[2]) * (intensities[2] - intensities[1]) > 0)
                {
                    if (Math.Abs(intensities[1] - intensities[0]) > Math.Abs(intensities[2] - intensities[1])
                        || (intensities[1] - intensities[0]) * (intensities[2] - intensities[1]) < 0)
                    {
                        var temp1 = intensities[3] - intensities[2];
                        var temp2 = intensities[2] - intensities[1];
                        if (Math.Abs(temp2) < Math.Abs(temp1))
                        {
                            intensities[0] = intensities[1] - temp2;
                        }
                        else
                        {
                            intensities[1] = intensities[2] - temp1;
                            intensities[0] = intensities[1] - temp1;
                        }
                    }
                }
                else if ((intensities[3] - intensities[2]) * (intensities[2] - intensities[1]) < 0)
                {
                    var temp = (intensities[3] - intensities[1]) / 2.0;
                    intensities[2] = intensities[3] - temp;
                    intensities[1] = intensities[2] - temp;
                    intensities[0] = intensities[1] - temp;
                }
                // The last cycle is always replaced by linear extrapolation from the two cycles
                // before it, whatever its measured value.
                intensities[leng - 1] = (2 * intensities[leng - 2]) - intensities[leng - 3];
                double small = 1;
                // The first point is replaced by extrapolation from points 1 and 2 when it is at
                // or below 1, after any start repair above.
                intensities[0] = intensities[0] <= small ? (2 * intensities[1]) - intensities[2] : intensities[0];
                intensities[leng - 1] = intensities[leng - 1] <= small ? (2 * intensities[leng - 2]) - intensities[leng - 3] : intensities[leng - 1];
                // The scan runs left to right, so an already replaced value feeds the next one.
                // Example: 5, 0.5, 0.3, 8: i1 sees a next value of 0.3 ≤ 1 and copies 5; i2 then
                // averages 5 and 8 to get 6.5.
                for (int i = 1; i < leng - 1; i++)
                {
                    if (intensities[i] <= small)
                    {
                        if (intensities[i + 1] <= small)
                        {
                            intensities[i] = intensities[i - 1];
                        }
                        else
                        {
                            intensities[i] = (intensities[i - 1] + intensities[i + 1]) / 2;
                        }
                    }
                }
            }
            else if (leng >= 3)
            {
                intensities[0] = (2 * intensities[1]) - intensities[2];
                intensities[leng - 1] = (2 * intensities[leng - 2]) - intensities[leng - 3];
            }
        }

        /// <summary>
        /// Passes the repaired series with factor 0.1 to NumericsMethods._SupsmoFitting. Calibrate
        /// reads this same array back afterwards, so any effect must come from changes made to the
        /// array in place.
        /// </summary>
        private static void RawIntenProcess(double[] intensities)
        {
            double tempFactor = 0.1;
            NumericsMethods._SupsmoFitting(intensities, tempFactor);
        }
        /// <summary>
        /// Returns the calibrated cycle list. It works on DeepClone results rather than on the
        /// exper.RawData entries themselves.
        /// </summary>
        public IEnumerable<RawFlrData> Calibrate(Experiment exper, CalibrationDataType dataType)
        {
            List<RawFlrData> flrsClone = null;
            if (dataType == CalibrationDataType.All)
            {
                flrsClone = GetCalibratedAllData(exper);
            }
            else
            {
                flrsClone = GetCalibratedData(exper, dataType);
            }
            // An empty selection returns at once. This happens, for example, for Quan without a
            // quantification result or Melt without a melt result.
            if (flrsClone.Count == 0)
            {
                return flrsClone;
            }
            bool isClone = false;
            #region  对原始荧光数据进行预处理
            if (dataType == CalibrationDataType.All || dataType == CalibrationDataType.Quan)
            {
                // By default every cloned cycle is processed. For All with Ct data present, the
                // count is taken from the first Ct intensity series instead. That count must not
                // exceed the clone count, or the indexing below goes out of range.
                int realCycleNum = flrsClone.Count();
                if (dataType == CalibrationDataType.All && exper.Analysis.CtData.Intensities.ToArray().Length != 0)
                {
                    var ctData = exper.Analysis.CtData.Intensities.FirstOrDefault();
                    realCycleNum = ctData.Value.Length;
                }
                //对每一个通道的原始荧光数据进行预处理
                foreach (var well in exper.Plate.Wells)
                {
                    //获取well上所有的染料的通道集合
                    var dyes = well.Tasks.SelectMany(task => task.Assays.Select(assay => assay.Dye)).ToList();
                    foreach (var dye in dyes)
                    {
                        // Dye.Channel is treated as 1-based, so channel 1 maps to index 0 of the
                        // intensity arrays.
                        int iWell = well.WellIndex;
                        var chanelIndex = dye.Channel - 1;
                        var intensities = new double[realCycleNum];
                        for (int cycle = 0; cycle < realCycleNum; cycle++)
                        {
                            intensities[cycle] = flrsClone[cycle].RawIntensities[chanelIndex][iWell];
                        }
                        // Each series is built from RawIntensities and written to Intensities, so
                        // earlier Intensities for that channel and well are overwritten. A dye
                        // listed by several assays is processed again from the same raw values.
                        RawIntenPreProcess(intensities);
                        RawIntenProcess(intensities);
                        for (int cycle = 0; cycle < realCycleNum; cycle++)
                        {
                            flrsClone[cycle].Intensities[chanelIndex][iWell] = intensities[cycle];
                        }
                    }
                }
            }
            #endregion
            #region 进行校正
            // Preprocessing alone does not set isClone, so its output is not flagged or passed to
            // GetValidIntensity at the end.
            if (exper.Calibration.FlrProportionEnabled || exper.Calibration.CrosstalkEnabled)
            {
                if (exper.Calibration.CrosstalkEnabled)
                {
                    var crosstalkAlg = new CrosstalkCaliAlg();
                    //标准版上机运行过程只进行CA2000增益的检测
                    bool enableGainCali = true;
                    // Gain calibration inside the crosstalk step is skipped while the run is in
                    // progress or once a melt result exists.
                    if (exper.RunState == RunStatus.Running || exper.HasMeltResult())
                    {
                        enableGainCali = false;
                    }
                    crosstalkAlg.Calibrate(flrsClone, exper, enableGainCali);
                    isClone = true;
                }
                if (exper.Calibration.FlrProportionEnabled)
                {
                    var dyeCaliAlg = new FlrProportionCaliAlg();
                    dyeCaliAlg.Calibrate(flrsClone, exper);
                    isClone = true;
                }
            }
            #endregion
            #region 不能用静态ROX校正绝对荧光值
            // Passive-reference calibration runs after crosstalk and proportion calibration, on
            // their output, and never for melt data.
            if (!string.IsNullOrEmpty(exper.Experiment_Property.PassiveReferenceDyeName) && dataType != CalibrationDataType.Melt)
            {
                var passiveCaliAlg = new PassiveReferenceCaliAlg();
                passiveCaliAlg.Calibrate(flrsClone, exper);
                isClone = true;
            }
            #endregion
            // Every cycle gets a fresh 8-slot flag array, so flags carried over from the clone
            // source are dropped. Channel indices up to GetValidChannelCount() - 1 must stay below
            // 8.
            foreach (var flr in flrsClone)
            {
                flr.IsCalibrated = new bool[8];
            }
            if (isClone)
            {
                foreach (var flr in flrsClone)
                {
                    for (int i = 0; i < exper.GetValidChannelCount(); i++)
                    {
                        for (int j = 0; j < exper.GetWellCount(); j++)
                        {
                            // A channel is flagged for the cycle if any of its wells is below 1
                            // before GetValidIntensity rewrites that value.
                            if (flr.Intensities[i][j] < 1)
                            {
                                flr.IsCalibrated[i] = true;
                            }
                            flr.Intensities[i][j] = IntensityHelper.GetValidIntensity(flr.Intensities[i][j]);
                        }
                    }
                }
            }
            return flrsClone;
        }

        /// <summary>
        /// Returns clones only for Quan with a quantification result or Melt with a melt result.
        /// Any other combination yields an empty list.
        /// </summary>
        private static List<RawFlrData> GetCalibratedData(Experiment exper, CalibrationDataType dataType)
        {
            List<RawFlrData> flrsClone = new List<RawFlrData>();

            // 用Cq分析数据对CqData已分析阶段的数据进行校正
            if (dataType == CalibrationDataType.Quan && exper.HasQuanResult())
            {
                // Cycles are kept in RawData order whenever their StageIndex appears in
                // UsedStages. A stage listed twice still contributes each cycle once.
                int[] usedStageIndices = exper.Analysis.Setting.CtSetting.UsedStages;

                //将此阶段的原始数据复制出来，进行校正
                flrsClone.AddRange(
                                   exper.RawData
                                   .Where(x => usedStageIndices.Contains(x.StageIndex))
                                   .Select(x => x.DeepClone()));
            }
            // 用Tm分析数据对MeltData的阶段的数据进行校正
            if (dataType == CalibrationDataType.Melt && exper.HasMeltResult())
            {
                // Melt uses a single stage index, so only that stage's cycles are cloned.
                var meltStageIndex = exper.Analysis.Setting.MeltSetting.UsedStageIndex;
                //将此阶段的原始数据复制出来，进行校正
                flrsClone.AddRange(
                    exper.RawData
                        .Where(x => x.StageIndex == meltStageIndex)
                        .Select(x => x.DeepClone()));
            }
            return flrsClone;

        }
        /// <summary>
        /// 克隆所有数据
        /// </summary>
        /// <param name="exper"></param>
        /// <returns></returns>
        private static List<RawFlrData> GetCalibratedAllData(Experiment exper)
        {
            List<RawFlrData> flrsClone = new List<RawFlrData>();
            // Every raw cycle is cloned, whatever its stage, so all downstream steps work on
            // copies produced by DeepClone.
            flrsClone.AddRange(exper.RawData.Select(x => x.DeepClone()));
            return flrsClone;
        }
    }
}
