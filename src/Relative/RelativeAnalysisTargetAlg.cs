/*
 * Computes relative quantities for one target through the PellaRaAlg routines. It maps the
 * analysis settings to an interop settings record and flattens each sample's replicate values into
 * a length-prefixed array for CalcSdAlg. Each sample's summary is then passed to CalcRqAlg
 * together with the reference sample's first value. The reference summary must be computed before
 * the loop; without a reference sample the method returns and adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRaInterface;


namespace PellaRa.LineGene.Algorithms.Relative
{
    /// <summary>
    /// 相对定量分析算法
    /// </summary>
    public class RelativeAnalysisTargetAlg
    {
        private Dictionary<RelativeAnaysisSample, Alg03RQ.MiddleResult> middleResults;

        /// <summary>
        /// 相对定量分析目标【2023版】
        /// </summary>
        /// <param name="target"></param>
        public void Execute2023(IRelativeAnalysisTarget target)
        {
            // ΔΔCt maps to 1 and any other algorithm to 2; CalculateSD uses this code to pick Ct
            // values (1) or concentrations (2).
            var alg = target.RqSetting.Algorithm == RqAnalysisAlgorithm.DeltaDeltaCt ? 1 : 2;
            var rqSetting = new PellaRaInterface.RqSetting
            {
                Alg = alg,
                TubeKind = 2,
                ErrBarKind = target.RqSetting.StandardDeviations > 0 ? 2 : 1,
                ConfidenceLevel = 0,
                StandardDeviations = target.RqSetting.StandardDeviations
            };

            //预先校验下数据结构
            if (rqSetting.ErrBarKind == 1)
            {
                // The level is sent as its index in this list: 95 gives 0, 99 gives 2, 99.9 gives
                // 5. Matching is exact on double, so 98 yields -1 and the exception below.
                rqSetting.ConfidenceLevel = Array.IndexOf(new double[] { 95, 97, 99, 99.5, 99.7, 99.9 }, target.RqSetting.ConfidenceLevel);
                if (rqSetting.ConfidenceLevel == -1)
                {
                    throw new Exception($"ConfidenceLevel is wrong ({target.RqSetting.ConfidenceLevel})");
                }
            }

            double[] cmpSdValue = null;
            {
                // Without a reference sample (none set, or dropped for lack of data) this target
                // gets no results.
                var cmpsample = target.AnaysisSamples.FirstOrDefault(x => x.IsStandardComparison);
                if (cmpsample == null)
                {
                    return;
                }
                var cmp_goi = cmpsample.Datas.FirstOrDefault(x => x.Assay == target.GoiAssay);

                // Target samples hold only the target assay or housekeeping assays, so every entry
                // other than the target one is treated as a housekeeping assay.
                var cmp_hkgs = cmpsample.Datas.Where(x => x != cmp_goi).ToList();
                cmpSdValue = CalculateSD(rqSetting, cmp_goi, cmp_hkgs);
            }
            foreach (var sample in target.AnaysisSamples)
            {
                var goi = sample.Datas.FirstOrDefault(x => x.Assay == target.GoiAssay);
                var hkgs = sample.Datas.Where(x => x != goi).ToList();

                // A sample is skipped when it lacks the target assay or all housekeeping data; the
                // reference sample also passes here and gets its own result, flagged as the
                // comparison.
                if (goi != null && hkgs.Count() > 0)
                {
                    var sampleSdValue = CalculateSD(rqSetting, goi, hkgs);

                    // Only the first element of the reference summary is passed as the comparison
                    // value.
                    var rqResult = PellaRaAlg.CalcRqAlg(rqSetting, sampleSdValue, cmpSdValue[0]);

                    var sdresult = new PellaRa.LineGene.Models.RqSdResult(sample.SampleId, target.GoiAssay.Detector.Name)
                    {
                        IsStandardComparison = sample.IsStandardComparison,
                    };

                    // In ΔΔCt mode the mean and SD are stored as delta-Ct values; otherwise they
                    // are stored as normalized-quantity values.
                    if (target.RqSetting.Algorithm == RqAnalysisAlgorithm.DeltaDeltaCt)
                    {
                        sdresult.DeltaCtMean = rqResult.Mean;
                        sdresult.DeltaCtSD = rqResult.SD;
                        sdresult.DeltaDeltaCt = rqResult.DeltaDeltaCt;
                    }
                    else
                    {
                        sdresult.NormalizedQuantityMean = rqResult.Mean;
                        sdresult.NormalizedQuantityStdDev = rqResult.SD;
                    }
                    sdresult.Avg = rqResult.RQ;
                    sdresult.Max = rqResult.RqMax;
                    sdresult.Min = rqResult.RqMin;

                    target.RqResult.SdResults.Add(sdresult);
                }
            }
        }

        /// <summary>
        /// Builds [goiCount, goi values…, hkgCount, then each housekeeping assay's count and
        /// values]. Example: target Ct 20.1 and 20.3, one housekeeping assay with 15.0, 15.2 and
        /// 15.1, gives [2, 20.1, 20.3, 1, 3, 15.0, 15.2, 15.1].
        /// </summary>
        private double[] CalculateSD(PellaRaInterface.RqSetting rqSetting, RelativeAssayData goi, List<RelativeAssayData> hkgs)
        {
            var ctAlg = rqSetting.Alg == 1;

            var data = new List<double>();
            data.Add(goi.WcResults.Length);
            if (ctAlg)
            {
                data.AddRange(goi.WcResults.Select(x => x.Ct));
            }
            else
            {
                data.AddRange(goi.WcResults.Select(x => x.Concentration));
            }
            data.Add(hkgs.Count());
            foreach (var hkg in hkgs)
            {
                data.Add(hkg.WcResults.Length);
                if (ctAlg)
                {
                    data.AddRange(hkg.WcResults.Select(x => x.Ct));
                }
                else
                {
                    data.AddRange(hkg.WcResults.Select(x => x.Concentration));
                }
            }

            return PellaRaAlg.CalcSdAlg(rqSetting, data.ToArray());
        }
    }
}
