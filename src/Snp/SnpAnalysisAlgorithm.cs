/*
 * Runs SNP genotyping for every used detector of an experiment and replaces the experiment's SNP
 * results with the new ones. For fluorescence data the cycle is set to the last cycle, unless the
 * run was triggered by a cycle change. This must happen before the target is built, because its
 * constructor reads the cycle.
 */
namespace PellaRa.LineGene.Algorithms.Snp
{
    using System.Collections.Generic;
    using PellaRa.LineGene.Models;

    public class SnpAnalysisAlgorithm : IAnalysisAlgorithm
    {
        public SnpAnalysisReason AnalysisReason { get; set; }

        public SnpAnalysisAlgorithm()
        {
            this.AnalysisReason = SnpAnalysisReason.None;
        }

        public void Execute(Experiment exper)
        {
            SnpAnalysisDetectorAlg detectorAlg = new SnpAnalysisDetectorAlg();
            var targets = new List<SnpAnalysisTarget>();
            foreach (var detector in exper.Plate.GetUsedDetectors())
            {
                var setting = exper.Analysis.Setting.SnpSetting.FindSetting(detector.Name);
                if (setting.DataKind == SnpAnalysisDataKind.Fluorescence
                    && this.AnalysisReason != SnpAnalysisReason.CycleChanged)
                {
                    setting.CycleIndex = exper.Analysis.CtData.GetCycleCount() - 1;
                }
                var target = new SnpAnalysisTarget(exper, detector);
                detectorAlg.Execute(target, exper);
                targets.Add(target);
            }
            AcceptResult(exper, targets);
        }

        private void AcceptResult(Experiment exper, IEnumerable<SnpAnalysisTarget> targets)
        {
            foreach (var target in targets)
            {
                target.KeepManualCallsWhenNeed();
            }
            
            // Manual calls are copied from these old results before they are cleared; doing it
            // afterwards would lose them.
            var results = exper.Analysis.Result.SnpResult.WdResults;
            results.Clear();
            foreach (var tg in targets)
            {
                foreach (var item in tg.SnpResult.WdResults)
                {
                    results.Add(item);                    
                }
            }
        }
    }
}
