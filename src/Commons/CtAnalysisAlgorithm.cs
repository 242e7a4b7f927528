/*
 * Runs Ct analysis over every assay used on an experiment's plate, using one shared context whose
 * current target is switched for each assay. For each target, the well intensity curves are packed
 * into one flat array and passed to PellaRaAlg according to the target's algorithm name. The
 * resulting threshold, Ct values and fitted curves are written back onto the target, and the
 * standard curve and concentration steps then run on that same target. Execute also accepts the
 * analyzed result, while ExecuteReturnContext stops before that.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Models;
using static PellaRa.LineGene.Algorithms.Commons.Alg01;
using PellaRa.LineGene.Algorithms.Core;
using PellaRaInterface;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// Ct分析算法
    /// </summary>
    public class CtAnalysisAlgorithm : IAnalysisAlgorithm
    {
        /// <summary>
        /// 执行Ct分析
        /// </summary>
        public void Execute(Experiment exper)
        {
            // Acceptance happens only after every assay has been processed; ExecuteReturnContext
            // itself never accepts the result.
            var context = this.ExecuteReturnContext(exper);

            context.Logger.Info("Accept ct analyzed result.");
            context.AcceptAnalyzedResult();

            context.Logger.Info("Ct Analysis end.");
        }

        /// <summary>
        /// 执行Ct分析，并返回算法上下文
        /// </summary>
        public CtAnalyzeAlgorithmContext ExecuteReturnContext(Experiment exper)
        {
            var context = this.CreateAnalyzeAlgorithmContext(exper);

            context.Logger.Info("Ct Analysis start.");

            // The current target must be set before ExecuteCurrentTarget, because every step below
            // reads context.CurrentTarget instead of taking the assay as a parameter.
            Action<Assay> action = delegate (Assay assay)
            {
                context.SetCurrentTarget(assay);
                this.ExecuteCurrentTarget(context);
            };

            foreach (var assay in exper.GetPlateUsedAssays())
            {
                action(assay);
            }

            return context;
        }

        /// <summary>
        /// 执行当前靶标项目
        /// </summary>
        protected virtual void ExecuteCurrentTarget(ICtAnalyzeAlgorithmContext context)
        {
            // Ct comes first, so the concentration step runs on wells whose Ct and intensities
            // were already rewritten.
            this.CalculateCurrentTargetCt2023(context);
            this.CalculateCurrentTargetConcentration(context);
        }

        /// <summary>
        /// 计算当前靶标项目Ct值
        /// </summary>
        protected virtual void CalculateCurrentTargetCt2023(ICtAnalyzeAlgorithmContext context)
        {
            context.Logger.Info("CalculateCt start.");

            //准备数据
            var target = context.CurrentTarget;
            // cycleCount ends up as the cycle count of the last well, so the flat layout below
            // assumes every well has the same number of cycles.
            int wdNum = target.Wells.Count, cycleCount = 0;
            double threshold = 0;
            double[] data = new double[0];
            int offset = 0;
            // Wells are packed back to back in target.Wells order. For example, 3 wells of 40
            // cycles give a 120-value array with the second well at offset 40. The fitResult and
            // ctArray indexes follow this same order.
            foreach (AnalyzedWell well in target.Wells)
            {
                var wellData = target.QuanIntensities[well.WellIndex];
                cycleCount = wellData.Count();
                Array.Resize<double>(ref data, data.Length + cycleCount);
                Array.Copy(wellData, 0, data, offset, cycleCount);
                offset += cycleCount;
            }

            //专业算法分析
            double[] ctArray = new double[wdNum];
            var algName = target.AlgorithmName;
            FittingResult[] fitResult = new FittingResult[wdNum];
            // An algorithm name that matches neither branch leaves Ct, threshold and intensities
            // untouched, and only the log lines are written.
            if (algName == AlgorithmNames.Ct.MaxSecondDerivative)
            {
                for (int k = 0; k < wdNum; k++)
                {
                    fitResult[k].Method = (short)FitMethod.Sigmod;
                }
                // In this branch the computed threshold always replaces the target's threshold,
                // whatever AutomaticThreshold says.
                threshold = PellaRaAlg.CalcThresholdAlg(ref fitResult, data.ToArray(), wdNum, cycleCount);
                target.CtSetting.Threshold = threshold;
                ctArray = PellaRaAlg.SigmoidBatchCalculateCt(fitResult, target.CtSetting.Threshold);
                int wdIndex = 0;
                var cycleArray = PellaRaAlg.Increasing(1, 1, cycleCount);
                foreach (var well in target.Wells)
                {
                    double ct = ctArray[wdIndex];
                    // A NaN Ct is stored as 0, so later code sees 0 rather than NaN.
                    if ((double.IsNaN(ct))) ct = 0;
                    target.Wells[wdIndex].Ct = ct;

                    FittingResult fitRes = fitResult[wdIndex];
                    var wdNo = well.WellIndex;
                    // The fitted sigmoid values, floored at 0.01, overwrite the well's raw
                    // intensities in place.
                    double[] fitData = PellaRaAlg.SigmoidF(fitRes.SigmoidCoeff, cycleArray);
                    for (int cycle = 0; cycle < cycleCount; cycle++)
                    {
                        if (fitData[cycle] < 0.01)
                        {
                            fitData[cycle] = 0.01;
                        }
                        target.QuanIntensities[wdNo][cycle] = fitData[cycle];
                    }

                    wdIndex++;
                    // Only Cy0 from the fit is kept as the well's S-curve result.
                    var curveFitPara = new SCurveFittingResult { Cy0Ct = fitRes.Cy0 };
                    context.SCurveResults.Add(well, curveFitPara);
                }
            }
            else if(algName == AlgorithmNames.Ct.Linreg || algName == AlgorithmNames.Ct.Default)
            {
                for (int k = 0; k < wdNum; k++)
                {
                    fitResult[k].Method = (short)FitMethod.Linreg;
                }
                int wellIndex = 0;
                foreach(var well in target.Wells)
                {
                    // Wells whose setting has AutomaticBaseline false pass in their baseline
                    // range, cast to short; other wells keep the default Startpoint and Endpoint.
                    var baseline = target.CtSetting.WellSettings.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                    if (baseline != null && !baseline.AutomaticBaseline)
                    {
                        fitResult[wellIndex].Startpoint = (short)baseline.BaselineStart;
                        fitResult[wellIndex].Endpoint = (short)baseline.BaselineEnd;
                    }
                    wellIndex++;
                }
                // fitResult is passed by ref, and its Startpoint and Endpoint are read back below
                // for wells with automatic baselines.
                threshold = PellaRaAlg.CalcThresholdAlg(ref fitResult, data.ToArray(), wdNum, cycleCount);
                // A manual threshold is kept here; the computed threshold is used only when
                // AutomaticThreshold is set.
                if (target.CtSetting.AutomaticThreshold)
                {
                    target.CtSetting.Threshold = threshold;
                }
                // Baselines chosen by the algorithm are stored back into the automatic-baseline
                // well settings, so those settings hold the range that was used.
                var wellParam = target.CtSetting.WellSettings.Where(x => x.AutomaticBaseline).ToList();
                wellIndex = 0;
                foreach(var well in target.Wells)
                {
                    var wellPrm = wellParam.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                    if (wellPrm != null)
                    {
                        wellPrm.BaselineStart = fitResult[wellIndex].Startpoint;
                        wellPrm.BaselineEnd = fitResult[wellIndex].Endpoint;
                    }
                    wellIndex++;
                }
                double[,] fluData;
                // Ct is computed against the target's current threshold, whether computed or
                // manual, and fluData holds the processed curves indexed as [cycle, well
                // position].
                ctArray = PellaRaAlg.LinearBatchCalculateCt(ref fitResult, target.CtSetting.Threshold, data, wdNum, cycleCount, out fluData);
                wellIndex = 0;
                foreach(var well in target.Wells)
                {
                    var ct = ctArray[wellIndex];
                    if (double.IsNaN(ct)) ct = 0;
                    target.Wells[wellIndex].Ct = ct;

                    var wdNo = well.WellIndex;
                    for (int cycle = 0; cycle < cycleCount; cycle++)
                    {
                        if(fluData[cycle, wellIndex] < 0.01)
                        {
                            fluData[cycle, wellIndex] = 0.01;
                        }
                        target.QuanIntensities[wdNo][cycle] = fluData[cycle, wellIndex];
                    }
                    // Cy0Ct takes the value straight from ctArray, before the NaN-to-0
                    // substitution that was applied to the well's Ct.
                    var curveFitPara = new SCurveFittingResult { Cy0Ct = ctArray[wellIndex] };
                    context.SCurveResults.Add(well, curveFitPara);

                    wellIndex++;
                }
            }

            context.Logger.Info("CalculateCt end.");
        }

        /// <summary>
        /// 计算当前靶标项目浓度值
        /// </summary>
        protected virtual void CalculateCurrentTargetConcentration(ICtAnalyzeAlgorithmContext context)
        {
            context.Logger.Info("StandardCurveCalcAlg execute.");
            new StandardCurveCalcAlg().Calculate(context.CurrentTarget, context.Exper.GetWellCount());

            context.Logger.Info("ConcentrationCalcAlg execute.");
            new ConcentrationCalcAlg().Calculate(context.CurrentTarget);
        }

        /// <summary>
        /// 创建算法上下文
        /// </summary>	
        protected virtual CtAnalyzeAlgorithmContext CreateAnalyzeAlgorithmContext(Experiment exper)
        {
            var context = new CtAnalyzeAlgorithmContext(exper);
            // Fluorescence calibration is applied once when the context is created, before any
            // assay is analyzed.
            context.CalibrateFlrData(false);
            return context;
        }
    }
}
