/*
 * Runs relative quantification for an experiment. Detectors that the settings mark as endogenous
 * controls supply the housekeeping assays, and each other used detector becomes one target
 * computed against all of them. With no control detector no target is built, yet the stored
 * results are still cleared, leaving an empty result set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    public class RelativeAnalysisAlgorithm : IAnalysisAlgorithm
    {
        public void Execute(Experiment exper)
        {
            Execute(new RqAnalysisContext(exper));
        }

        public void Execute(RqAnalysisContext exper)
        {
            var alg = new RelativeAnalysisTargetAlg();

            var targets = new List<RelativeAnalysisTarget>();

            IEnumerable<Detector> detectors = exper.GetUsedDetectors();
            var hkgDetectors = detectors.Where(x => exper.RqSetting.IsEndogenousControl(x.Name)).ToArray();
            // Only the first assay of each detector is used, for controls and targets alike.
            var hkgAssays = hkgDetectors.Select(x => x.Assays[0]).ToArray();
            detectors = detectors.Where(x => !hkgDetectors.Contains(x)).ToArray();
            if (hkgAssays.Count() > 0)
            {
                foreach (var detector in detectors)
                {
                    var target = new RelativeAnalysisTarget(exper, detector.Assays[0], hkgAssays);
                    alg.Execute2023(target);
                    targets.Add(target);
                }
            }

            AcceptResult(exper, targets);
        }

        private void AcceptResult(RqAnalysisContext exper, IEnumerable<RelativeAnalysisTarget> targets)
        {
            // Clearing before adding makes a rerun replace earlier results instead of appending to
            // them.
            exper.RqResult.Clear();

            foreach (var target in targets)
            {
                exper.RqResult.SdResults.Add(target.RqResult.SdResults);
            }
        }
    }
}
