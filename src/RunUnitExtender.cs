/*
 * Expands a thermal run program into a flat list of run units and estimates the total run time
 * from them. Extend walks the stages in order and carries each unit's target temperature forward
 * as the next unit's start temperature. It also keeps a per stage-and-step record of the last
 * computed temperature, so repeated cycles can shift their target. CalcUnitTempAndRampTime fills
 * in each unit's target, ramp rate and ramp time through GetRealTempRampRate. GetTotalRunSeconds
 * then sums holding and ramp times plus transition and scanning allowances.
 */
using System;
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public static class RunUnitExtender
    {
        /// <summary>
        /// The fields are static and not read-only, so changing one affects every later
        /// calculation.
        /// </summary>
        public struct Default
        {
            /// <summary>
            /// 最大升温速度：6.0度/秒
            /// </summary>
            public static double MaxRampRate = 6.0;

            /// <summary>
            /// 缺省起始温度 25度
            /// </summary>
            public static byte StartTemp = 25;

            public static double OneChannelScanSeconds = 5.5;
            public static byte OverTempSeconds = 10;
        }
        /// <summary>
        /// Compares each non-infinite unit with the previous one, starting from currentUnit. With
        /// IsTube set, a non-melting unit whose target differs by at least 0.5 degrees gets 10
        /// extra seconds. The total is truncated to whole seconds.
        /// </summary>
        public static int GetTotalRunSeconds(IList<RunUnitInfo> units, int samplingChannelCount,
            RunUnitInfo currentUnit,bool IsTube = true)
        {
            double seconds = 0;
            var lastUnit = currentUnit;
            foreach (var unit in units)
            {
                // Skipped units do not become lastUnit, so the next comparison uses the unit
                // before them.
                if (unit.IsInfinite)
                    continue;
                seconds += unit.HoldingSeconds + unit.RampSeconds;
                if (!unit.IsMelting)
                {
                    //只有芯片数据level2mod为0时才需要检查是否需要10秒的过渡温度时间.
                    if (IsTube)
                    {
                        if (Math.Abs(lastUnit.TargetTemp - unit.TargetTemp) >= 0.5)
                        {
                            seconds += Default.OverTempSeconds;
                        }
                    }
                    
                }
                if (unit.IsScan)
                {
                    //需要采样的温度保持结束前5.5*通道个数的时间都要采样.
                    double minNeedTime = Default.OneChannelScanSeconds * samplingChannelCount;
                    // The 10 transition seconds count toward the scan window even when they were
                    // not added above. With 4 channels the window is 22 s, so a scan unit holding
                    // 5 s gets 22 - (5 + 10) = 7 more seconds.
                    if (unit.HoldingSeconds + RunUnitExtender.Default.OverTempSeconds < minNeedTime)
                    {
                        seconds += minNeedTime - (unit.HoldingSeconds + RunUnitExtender.Default.OverTempSeconds);
                    }
                }
                lastUnit = unit;
            }
            return (int)seconds;
        }

        /// <summary>
        /// A rate of 0 or above 6.0 becomes 6.0, and the part above 3 is cut to a tenth. So 6.0
        /// gives 3 + 3 × 0.3 / 3 = 3.3, 4.5 gives 3.15, and rates of 3 or less pass unchanged.
        /// </summary>
        private static double GetRealTempRampRate(double rampRate)
        {
            if (rampRate == 0)
                rampRate = Default.MaxRampRate;
            else if (rampRate > Default.MaxRampRate)
                rampRate = Default.MaxRampRate;

            if (rampRate >= 3)
            {
                if (rampRate > 3)
                    rampRate = 3 + (rampRate - 3) * 0.3 / 3;
            }

            return rampRate;
        }

        /// <summary>
        /// 将程序展开为运行单元.
        /// </summary>
        /// <param name="program"></param>
        /// <returns></returns>
        public static IList<RunUnitInfo> Extend(RunProgram program)
        {
            IList<RunUnitInfo> units = new List<RunUnitInfo>();
            // Keys are stage shifted left 8 bits plus step, so they stay distinct only while step
            // indexes are below 256.
            Dictionary<int, double> unitTempDict = new Dictionary<int, double>();
            RunUnitInfo lastUnit = new RunUnitInfo { TargetTemp = Default.StartTemp};
            for (short stageIndex = 0; stageIndex < program.Stages.Count; stageIndex++)
            {
                RunStage stage = program.Stages[stageIndex];
                //一般阶段.
                if (stage.StageType == RunStageType.Normal || stage.StageType == RunStageType.Scan)
                {
                    for (short cycleIndex = 0; cycleIndex < stage.CycleCount; cycleIndex++)
                    {
                        for (short stepIndex = 0; stepIndex < stage.Steps.Count; stepIndex++)
                        {
                            RunStep step = stage.Steps[stepIndex];
                            RunUnitInfo unit = new RunUnitInfo
                            {
                                Stage = stageIndex,
                                Cycle = cycleIndex,
                                Step = stepIndex,
                                StartTemp = lastUnit.TargetTemp,
                                HoldingSeconds = step.HoldingSeconds,
                                IsScan = step.IsScan
                            };
                            var dictKey = (unit.Stage << 8) + unit.Step;
                            // Extension applies only when the extension target, the begin cycle
                            // and the step increment are all set.
                            bool hasExtion = step.ExtionTargetTemp == null || step.ExtionBeginCycle == null
                                || step.StepTemp == null ? false : true;
                            // A 0 is passed when no earlier cycle of this step exists;
                            // CalcUnitTempAndRampTime then keeps the step target.
                            CalcUnitTempAndRampTime(unit, step,
                                unitTempDict.ContainsKey(dictKey) ? unitTempDict[dictKey] : 0, hasExtion);
                            unitTempDict[dictKey] = unit.TargetTemp;
                            units.Add(unit);
                            lastUnit = unit;
                        }
                    }
                }
                //解链.
                else if (stage.StageType == RunStageType.Melting)
                {
                    for (short stepIndex = 0; stepIndex < stage.Steps.Count; stepIndex++)
                    {
                        RunStep step = stage.Steps[stepIndex];
                        RunUnitInfo unit = new RunUnitInfo
                        {
                            Stage = stageIndex,
                            Cycle = 0,
                            Step = stepIndex,
                            StartTemp = lastUnit.TargetTemp,
                            HoldingSeconds = step.HoldingSeconds,
                            IsScan = step.IsScan
                        };
                        var dictKey = (unit.Stage << 8) + unit.Step;

                        //如果是解链步骤，且StageTemp和StepHoldingSeconds有效时则需要分解.
                        if (step.IsDissociation && stage.StepTempStat)
                        {
                            var lastTemp = lastUnit == null ? Default.StartTemp : lastUnit.TargetTemp;
                            // This counts the units from the previous temperature to the target,
                            // both ends included. Going from 60 to 95 in steps of 0.5 gives f = 70
                            // + 1 = 71 units: 60, 60.5, …, 95.
                            double f = ((Math.Abs(step.TargetTemp - lastTemp)) / step.StepTemp.Value) + 1; //主要目的为计算出循环数
                            int cycleCount = (int)f;
                            // A leftover above 0.01 degrees adds a final partial step. From 60 to
                            // 61 by 0.3, f ≈ 4.33 and 0.3 × 0.33 ≈ 0.1, giving 5 units: 60, 60.3,
                            // 60.6, 60.9 and 61 after clamping.
                            if ((step.StepTemp.Value * (f - cycleCount)) > 0.01)
                            {
                                cycleCount += 1;
                            }
                            //构建中间步骤的曲线step.
                            var tmp = step.DeepClone();
                            // tmp starts at the previous temperature, where the first unit sits;
                            // each later unit is one increment further.
                            tmp.TargetTemp = lastTemp;
                            double unitStartTemp = lastTemp;
                            for (short i = 0; i < cycleCount; ++i)
                            {
                                // Each unit copies the previous one, keeping stage, step and scan
                                // flag; the unit built before the loop is never added itself.
                                unit = unit.DeepClone();
                                unit.HoldingSeconds = stage.StepHoldingSeconds;
                                unit.StartTemp = unitStartTemp;
                                unit.Cycle = i;
                                unit.IsMelting = true;

                                // Unit 0 sits at the previous temperature, and each later unit
                                // moves one increment toward the target, clamped so it never
                                // passes it.
                                if (i > 0 && step.TargetTemp > lastTemp)
                                {
                                    tmp.TargetTemp += step.StepTemp.Value;
                                    if (tmp.TargetTemp > step.TargetTemp)
                                    {
                                        tmp.TargetTemp = step.TargetTemp;
                                    }
                                }
                                else if (i > 0)
                                {
                                    tmp.TargetTemp -= step.StepTemp.Value;
                                    if (tmp.TargetTemp < step.TargetTemp)
                                    {
                                        tmp.TargetTemp = step.TargetTemp;
                                    }
                                }
                                CalcUnitTempAndRampTime(unit, tmp, unitStartTemp, false);

                                units.Add(unit);
                                unitStartTemp = tmp.TargetTemp;
                            }
                        }
                        else
                        {
                            CalcUnitTempAndRampTime(unit, step,
                            unitTempDict.ContainsKey(dictKey) ? unitTempDict[dictKey] : 0, false);

                            units.Add(unit);
                        }
                        // After a dissociation step, unit is the last generated one, so the record
                        // and the next start temperature use the final melting temperature.
                        unitTempDict[dictKey] = unit.TargetTemp;
                        lastUnit = unit;                        
                    }
                }
                // 无穷阶段
                else if (stage.StageType == RunStageType.Infinite)
                {
                    // Only the first step is used. This unit is stored neither as lastUnit nor in
                    // the record, so a following stage starts from the unit before it.
                    RunStep step = stage.Steps[0];
                    var unit = new RunUnitInfo
                    {
                        Stage = stageIndex,
                        Cycle = 0,
                        Step = 0,
                        StartTemp = lastUnit.TargetTemp,
                        HoldingSeconds = int.MaxValue,
                        IsScan = false,
                        IsInfinite = true
                    };
                    CalcUnitTempAndRampTime(unit, step, 0, false);
                    units.Add(unit);
                }
            }
            return units;
        }

        /// <summary>
        /// StartTemp must already be set. With extension on, cycles up to ExtionBeginCycle hold the
        /// previous cycle's temperature, and later cycles move StepTemp per cycle past it, clamped
        /// at ExtionTargetTemp. Example: target 60, begin cycle 2, increment 1, extension target 63
        /// gives 60, 60, 60, 61, 62, 63, then 63 onward, since lastTemp then equals the extension
        /// target.
        /// </summary>
        private static void CalcUnitTempAndRampTime(RunUnitInfo unitInfo, RunStep step, double lastTemp, bool hasExtion)
        {
            double temp = step.TargetTemp;

            if (hasExtion)
            {
                if (unitInfo.Cycle > step.ExtionBeginCycle && lastTemp != step.ExtionTargetTemp.Value)
                {
                    temp = step.TargetTemp + (unitInfo.Cycle - step.ExtionBeginCycle.Value) * step.StepTemp.Value;
                    if (step.ExtionTargetTemp.Value > lastTemp)
                    {
                        if (temp > step.ExtionTargetTemp.Value)
                            temp = step.ExtionTargetTemp.Value;
                    }
                    else
                    {
                        if (temp < step.ExtionTargetTemp.Value)
                            temp = step.ExtionTargetTemp.Value;
                    }
                }
                else if (lastTemp > 0)
                {
                    temp = lastTemp;
                }
            }

            unitInfo.TargetTemp = temp;
            unitInfo.RampRate = GetRealTempRampRate(step.RampRate);

            double tempDiff = Math.Abs(unitInfo.StartTemp - temp);
            // Every ramp gets 3 extra seconds, and the stored rate becomes the average including
            // them. Going from 25 to 95 at requested rate 0 uses 3.3, so 70 / 3.3 + 3 ≈ 24.2 s at
            // about 2.89 degrees per second. A zero difference gives 3 s at rate 0.
            unitInfo.RampSeconds = tempDiff / unitInfo.RampRate + 3;
            unitInfo.RampRate = tempDiff / unitInfo.RampSeconds;
        }
    }
}
