/*
 * Fits a least-squares line of Ct against log10 of the known concentration over standard wells
 * with Ct at least 1 and a positive known concentration. It stores the slope, intercept, relative
 * error and correlation in the target's StdCurveResult, and overwrites each standard well's
 * Concentration with its log10 value. With fewer than two distinct concentrations, only
 * NumberOfValidStandard is set. For example, standards at 10 and 100 with Ct 30 and 26.7 give x
 * values of 1 and 2, a slope of -3.3, an intercept of 33.3 and a correlation of -1.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public class StandardCurveCalcAlg
    {
        public void Calculate(ICtAnalyzedTarget target, int plateWellCount)
        {
            StandardCurveResult result = target.StdCurveResult;//为了少写几个target.StdCurveResult
            //标准物孔
            IList<AnalyzedWell> wells = target.Wells.Where(x => x.TaskType == AssayTaskType.Standard
                && x.Ct >= 1 && x.KnownConcentration > double.Epsilon).ToList();

            //如果是使用别的实验的标准曲线时,实际上孔是不需要实验包含STANDARD就行,但不能用当前实验里的孔的值.但最大的孔数与当前实验一样.
            if (target.StdCurveSetting.IsUsedImportedSetting)
            {
                // With an imported setting, only wells whose index is at or beyond the plate's
                // well count are used.
                wells = wells.Where(x => x.WellIndex >= plateWellCount && x.Ct >= 1).ToList();
            }


            // Replicates count once, so triplicates at 10 and 100 give 2; the fit itself still
            // uses every replicate well.
            result.NumberOfValidStandard = (short)wells.Select(x => x.KnownConcentration).Distinct().Count();
            if (result.NumberOfValidStandard < 2)
            {
                return;
            }

            //逐个求出，Log(C)后
            foreach (var w in wells)
            {
                // The log replaces the well's Concentration; for example, a known concentration of
                // 1000 stores 3.
                w.Concentration = Math.Log10(w.KnownConcentration);
            }
            //计算各数的平均值
            double i1 = 0;
            double i2 = 0;
            double i3 = 0;

            double averageConcentration = 0;
            double averageCt = 0;

            // The means are taken over the log concentrations computed just above, not over the
            // raw known concentrations.
            averageConcentration = wells.Average(x => x.Concentration);
            averageCt = wells.Average(x => x.Ct);

            //计算L1・L2
            foreach (var s in wells)
            {
                // i1 sums the cross products of the deviations, i2 the squared x deviations and i3
                // the squared Ct deviations; the slope and correlation are built from these three
                // sums.
                i1 += (s.Concentration - averageConcentration) * (s.Ct - averageCt);
                i2 += (s.Concentration - averageConcentration) * (s.Concentration - averageConcentration);
                i3 += (s.Ct - averageCt) * (s.Ct - averageCt);
            }

            //计算S
            result.Slop =  i1 / i2;

            //计算K
            result.Intercept = averageCt - result.Slop * averageConcentration;

            //计算均方差MS
            result.Error = 0;
            foreach (var w in wells)
            {
                var x = w.Concentration * result.Slop + result.Intercept;
                result.Error += Math.Pow(w.Ct - x, 2);
            }
            // The root-mean-square residual is divided by the mean Ct; residuals of 0.2 and -0.2
            // with a mean Ct of 20 give sqrt(0.04)/20 = 0.01.
            result.Error = Math.Sqrt(result.Error / wells.Count) / averageCt;

            //计算C
            result.Correlation = i1 / Math.Sqrt(i2 * i3);
        }
    }
}
