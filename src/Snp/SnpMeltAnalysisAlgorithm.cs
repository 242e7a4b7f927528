/*
 * Runs SNP melt analysis for each used detector on the plate, then replaces the experiment's
 * stored well results with the new ones. For targets whose settings keep manual calls, a new
 * result copies the genotype and manual flag from a matching stored result that was set manually.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Snp
{
    public class SnpMeltAnalysisAlgorithm : IAnalysisAlgorithm
    {
        public void Execute(Experiment exper)
        {
            var alg = new SnpAnalysisDetectorAlg();

            var targets = new List<SnpAnalysisTarget>();
            foreach (var detector in exper.Plate.GetUsedDetectors())
            {
                var target = new SnpAnalysisTarget(exper, detector);
                alg.Execute(target, exper);

                targets.Add(target);
            }

            AcceptResult(exper, targets);
        }

        private void AcceptResult(Experiment exper, IEnumerable<SnpAnalysisTarget> targets)
        {
            var exist = exper.Analysis.Result.SnpResult.WdResults;

            foreach (var target in targets)
            {
                if (target.SnpSetting.IsKeepManualCalls)
                {
                    foreach (var newResult in target.SnpResult.WdResults)
                    {
                        // A match needs the same detector name and well index; only the first
                        // match is checked.
                        var old = exist.FirstOrDefault(x => x.DetectorName == newResult.DetectorName && x.WellIndex == newResult.WellIndex);
                        if (old != null && old.IsManual)
                        {
                            newResult.IsManual = true;
                            newResult.Genotype = old.Genotype;
                        }
                    }
                }
            }

            // Manual calls are merged before this line because the old results are read from the
            // same collection that is emptied here.
            exist.Clear();
            foreach (var target in targets)
            {
                foreach (var item in target.SnpResult.WdResults)
                {
                    exist.Add(item);
                }
            }
        }
    }
}
