/*
 * Runs SNP calling for one detector by data kind: fluorescence goes to FluorescenceSnpAnalysisAlg,
 * Ct data is called here, and any other kind leaves results untouched. The Ct path places each
 * well at its X and Y Ct values, moving missing values (0) to a position past the run. It then
 * assigns a genotype by where the point falls relative to the X and Y Ct thresholds.
 */
using PellaRa.LineGene.Models;
using System;
using System.Drawing;

namespace PellaRa.LineGene.Algorithms.Snp
{
    using PellaRa.LineGene.Algorithms.Snp;

    public class SnpAnalysisDetectorAlg
    {
        public void Execute(ISnpAnalyzedTarget target, Experiment exper)
        {
            if (target.SnpSetting.DataKind == SnpAnalysisDataKind.Ct)
            {
                ExecuteByCt(target, exper);

            }
            else if (target.SnpSetting.DataKind == SnpAnalysisDataKind.Fluorescence)
            {
                var alg = new FluorescenceSnpAnalysisAlg();
                alg.Execute(target);
            }
        }
        private void ExecuteByCt(ISnpAnalyzedTarget target, Experiment exper)
        {
            int basicXValue = 0;
            int basicYValue = 0;
            int maxYValue = 0;
            int axis_x_location = 0;
            int axis_y_location = 0;
            
            //竖线.
            foreach (var result in target.SnpResult.WdResults)
            {
                // This is the largest Y Ct rounded to int; it stays 0 when no Y value is positive.
                if (result.Data[1] > maxYValue)
                {
                    maxYValue = Convert.ToInt32(result.Data[1]);
                }
            }
            int cycle_count = 0;
            // Takes the longest cycle count among Normal stages.
            foreach (var stage in exper.Run_Program.Stages)
            {
                if (stage.CycleCount > cycle_count && stage.StageType == RunStageType.Normal)
                {
                    cycle_count = stage.CycleCount;
                }
            }
            // The first detector setting's thresholds are filled in only when both are 0. They
            // become 32 for runs of up to 35 cycles and cycle count minus 3 otherwise, so a
            // 40-cycle run gets 37.
            if (exper.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold == 0
                && exper.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold == 0)
            {
                if (cycle_count <= 35)
                {
                    exper.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold = 32;
                    exper.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold = 32;
                }
                else
                {
                    exper.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold = cycle_count - 3;
                    exper.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold = cycle_count - 3;
                }
            }
            {
                // Convert.ToInt32 rounds to nearest with midpoints to even, so 32.5 becomes 32.
                axis_x_location = Convert.ToInt32(exper.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold);
                axis_y_location = Convert.ToInt32(exper.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold);
                //没有满足条件.
                if (exper.RuntimeInfo.CycleCount <= 32)
                {
                    basicXValue = 33;
                    if (maxYValue <= 32)
                    {
                        basicYValue = 33;
                    }
                    else
                    {
                        basicYValue = maxYValue + 1;
                    }
                }
                else
                {
                    basicXValue = cycle_count + 1;
                    //阴性的最大荧光值大于阈值.0
                    if (maxYValue <= cycle_count)
                    {
                        basicYValue = cycle_count + 1;
                    }
                    else
                    {
                        basicYValue = maxYValue + 1;
                    }
                }
            }


            // Manual wells are skipped only when manual calls are kept; otherwise they are
            // recomputed. The four checks are independent and cover every point, and a later match
            // overwrites an earlier one.
            int firstVal = 0;
            int secondVal = 0;
            foreach (var result in target.SnpResult.WdResults)
            {
                //如果是手动标注的则不清空.
                if (target.SnpSetting.IsKeepManualCalls && result.IsManual)
                {
                    continue;
                }
                firstVal = Convert.ToInt32(result.Data[0]);
                secondVal = Convert.ToInt32(result.Data[1]);
                Point p = new Point();
                // With 40 cycles and thresholds 37, X Ct 0 and Y Ct 25 becomes (41, 25), which
                // ends as HomozygoteYCall.
                if (firstVal == 0 && secondVal == 0)
                {
                    //为空值最左下角.
                    p = new Point(basicXValue, basicYValue);
                }
                else if (firstVal == 0 && secondVal != 0)
                {
                    p = new Point(basicXValue, secondVal);
                }
                else if (firstVal != 0 && secondVal == 0)
                {
                    p = new Point(firstVal, basicYValue);
                }
                else
                {
                    p = new Point(firstVal, secondVal);
                }
                //介于左上方
                if (p.X >= axis_x_location && p.Y >= axis_y_location)
                {
                    result.Genotype = SnpGenotype.NoDetected;
                }
                //介于右下方
                if (p.X <= axis_x_location && p.Y <= axis_y_location)
                {
                    result.Genotype = SnpGenotype.Heterozygote;

                }
                //左下方
                if (p.X < axis_x_location && p.Y >= axis_y_location)
                {
                    result.Genotype = SnpGenotype.HomozygoteXCall;
                }
                //右上方
                if (p.X >= axis_x_location && p.Y < axis_y_location)
                {
                    result.Genotype = SnpGenotype.HomozygoteYCall;
                }
            }
        }
    }
}
