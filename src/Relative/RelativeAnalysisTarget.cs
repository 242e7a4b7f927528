/*
 * Gathers the well results that feed relative quantification for one gene-of-interest assay and
 * its housekeeping assays. The constructor stores the context and settings, creates an empty
 * result, then groups qualifying well results into samples. The reference sample is kept only when
 * it has data for both the target assay and at least one housekeeping assay. Each other sample id
 * becomes an ordinary sample grouped by assay, with no such completeness check here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    /// <summary>
    /// 相对定量分析目标
    /// </summary>
    public class RelativeAnalysisTarget : IRelativeAnalysisTarget
    {
        private readonly RqAnalysisContext Exper;

        /// <summary>
        /// Pairs a well result with its resolved well and assay, so grouping by sample id and by
        /// assay needs no second lookup.
        /// </summary>
        class CtWcResultEx
        {
            public CtWcResult WcResult;
            public Assay Assay;
            public Well Well;
        }

        /// <summary>
        /// 获取 GOI靶标
        /// </summary>
        public Assay GoiAssay
        {
            get; private set;
        }

        public IEnumerable<Assay> HkgAssays
        {
            get; private set;
        }

        /// <summary>
        /// 获取 计算需求数据的样品
        /// </summary>
        public IEnumerable<RelativeAnaysisSample> AnaysisSamples
        {
            get; private set;
        }

        /// <summary>
        /// 获取 相对定量计算相关的参数
        /// </summary>
        public RqAnalysisSetting RqSetting
        {
            get; private set;
        }

        /// <summary>
        /// 获取 相对定量分析结果
        /// </summary>
        public RqResult RqResult
        {
            get; private set;
        }

        public RelativeAnalysisTarget(RqAnalysisContext exper, Assay goiAssay, IEnumerable<Assay> hkgAssays)
        {
            Exper = exper;
            GoiAssay = goiAssay;
            HkgAssays = hkgAssays;

            RqSetting = exper.RqSetting;
            RqResult = new RqResult();

            // Must come after the assignments above, because sample preparation reads Exper,
            // RqSetting, GoiAssay and HkgAssays.
            AnaysisSamples = PrepareAnaysisSamples();
        }

        private IEnumerable<RelativeAnaysisSample> PrepareAnaysisSamples()
        {
            var samples = new List<RelativeAnaysisSample>();

            var ctwcResults = GetWcResultEx();

            //标准品
            var refSampleId = Exper.RqSetting.ReferenceSampleId;
            var stdcmpResults = ctwcResults.Where(x => x.Well.SampleId == refSampleId).ToList();
            if (stdcmpResults.Count() > 0)
            {
                var groups = stdcmpResults.GroupBy(x => x.Assay).ToList();
                // If either assay kind is missing, the reference sample is dropped entirely, and
                // the target algorithm later produces no results for this target.
                if (groups.Any(x => x.Key == GoiAssay) && groups.Any(x => HkgAssays.Contains(x.Key)))
                {
                    var datas = new List<RelativeAssayData>();
                    foreach (var group in groups)
                    {
                        datas.Add(new RelativeAssayData(group.Key, group.Select(x => x.WcResult).ToArray()));
                    }
                    samples.Add(new RelativeAnaysisSample(refSampleId, datas.ToArray(), true));
                }
            }
            //其他样品
            ctwcResults = ctwcResults.Where(x => !stdcmpResults.Contains(x)).ToList();
            if (ctwcResults.Count() > 0)
            {
                // One sample per distinct id, holding one entry per assay with that assay's
                // replicates; e.g. three target wells and two housekeeping wells give two entries
                // of 3 and 2 results.
                foreach (var sampleGroup in ctwcResults.GroupBy(x => x.Well.SampleId).ToList())
                {
                    var datas = new List<RelativeAssayData>();
                    foreach (var assayGroup in sampleGroup.GroupBy(x => x.Assay))
                    {
                        datas.Add(new RelativeAssayData(assayGroup.Key, assayGroup.Select(x => x.WcResult).ToArray()));
                    }
                    samples.Add(new RelativeAnaysisSample(sampleGroup.Key, datas.ToArray(), false));
                }
            }

            return samples.ToArray();
        }

        private List<CtWcResultEx> GetWcResultEx()
        {
            var wcResultsEx = new List<CtWcResultEx>();

            foreach (var wcResult in Exper.WcResults)
            {
                // A Ct below 1 is excluded from the analysis.
                if (wcResult.Ct < 1)
                    continue;

                // For the standard-curve algorithm the concentration must be at least
                // double.Epsilon, so zero and negative values are dropped.
                if (RqSetting.Algorithm == RqAnalysisAlgorithm.StandardCurve && wcResult.Concentration < double.Epsilon)
                    continue;
                // First throws when no well has this index.
                var well = Exper.Wells.First(x => x.WellIndex == wcResult.WellIndex);
                if (string.IsNullOrEmpty(well.SampleId))
                    continue;
                // Only the first task on the result's channel is considered, and only Unknown
                // tasks pass; any other task type is skipped.
                var assayTask = well.FindAssayTasks(x => x.ChannelIndex == wcResult.ChannelIndex).FirstOrDefault();
                if (assayTask == null || assayTask.TaskType != AssayTaskType.Unknown)
                    continue;

                wcResultsEx.Add(new CtWcResultEx()
                {
                    WcResult = wcResult,
                    Well = well,
                    Assay = assayTask.Assay
                });
            }

            // Narrows the results to this target's assay and its housekeeping assays.
            wcResultsEx = wcResultsEx.Where(x => x.Assay == GoiAssay || HkgAssays.Contains(x.Assay)).ToList();
            return wcResultsEx;
        }
    }
}
