/*
 * Converts each well's Ct into a concentration with the target's standard curve and stores the
 * result on the well.
 */
using PellaRa.LineGene.Models;
using System;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public class ConcentrationCalcAlg
    {
        /// <summary>
        /// 计算未知样品浓度
        /// </summary>
        public void Calculate(ICtAnalyzedTarget target)
        {
            var stdCurveResult = target.StdCurveResult;
            // With fewer than two valid standards, no well is touched and any earlier
            // concentrations stay as they were.
            if (stdCurveResult.NumberOfValidStandard < 2)
            {
                return;
            }
            double logConcentration = 0;
            foreach (AnalyzedWell well in target.Wells)
            {
                // A Ct at or below 1.0 counts as no usable Ct, so that well's concentration is
                // left unchanged.
                if (well.Ct <= 1.0)
                {
                    continue;
                }
                // This inverts the curve Ct = Slop · log10(concentration) + Intercept.
                logConcentration = (well.Ct - stdCurveResult.Intercept) / stdCurveResult.Slop;
                if (stdCurveResult.Slop >= 0)    //计算获得的Slope值一般都是负数，如果出现非负数，证明特殊异常情况，将该结果直接赋值为0
                {
                    well.Concentration = 0;
                    continue;
                }
                // Concentration is 10^logConcentration; example: Ct 25, intercept 38, slope -3.3
                // gives about 10^3.94, roughly 8700.
                well.Concentration = Math.Exp(Math.Log(10) * logConcentration);
            }
        }
    }
}
