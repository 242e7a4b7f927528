/*
 * Runs the HRM analysis over one experiment. First each assay setting's Premelt and Postmelt
 * region is either detected again or only range-checked. Then the HRM assay results are rebuilt
 * with one entry per melt assay result, and each well and channel curve in it is aligned. Last,
 * difference curves and genotypes are computed from those aligned curves. The steps must run in
 * this order, because each one reads what the step before it stored on the experiment.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.HRM
{
    /// <summary>
    /// HRM assay algorithm
    /// </summary>
    internal class HRMAnalysisAlgorithm
    {
        public void Execute(Experiment exper)
        {
            var context = new HRMAnalyzeAlgorithmContext(exper);
            context.Logger.Info("HRM Melt Analysis start.");

            // Manual analysis area, check validity
            foreach (var hasItem in exper.Analysis.Setting.HRMSetting.HRMAssaySettings)
            {
                // A used setting has its regions found again from the melt peaks, and
                // MeltRegionAnalysis then runs CheckRegion itself. An unused setting only gets
                // CheckRegion, which resets regions lying outside the melt temperature span.
                if (hasItem.Used)
                {
                    HRMMeltRegionAnalysisAlgorithm.MeltRegionAnalysis(hasItem, exper);
                }
                else
                {
                    HRMMeltRegionAnalysisAlgorithm.CheckRegion(hasItem, exper);
                }
            }

            MeltAssayResultCollection meltAssayResults = exper.Analysis.Result.MeltResult.AssayResults;
            HRMAssayResultCollection hrmAssayResults = exper.Analysis.Result.HRMResult.AssayResults;

            // The collection is emptied so that a rerun does not add more results. It also makes
            // hrmAssayResults[i] below the item just added for meltAssayResults[i].
            hrmAssayResults.Clear();
            for (int i = 0; i < meltAssayResults.Count(); i++)
            {
                hrmAssayResults.Add(new HRMAssayResult(meltAssayResults[i].DetectorName, meltAssayResults[i].ChannelIndex, meltAssayResults[i].PeakThreshold));
                for (int j = 0; j < meltAssayResults[i].WcResults.Count(); j++)
                {
                    HRMWcResult hrmWcResult = new HRMAlignedAlgorithm().CalculateAlignedData(meltAssayResults[i].WcResults[j], exper);
                    hrmAssayResults[i].HRMWcResults.Add(hrmWcResult);
                }
            }
            // Both steps read AlignedData from the HRM results, so they must follow the loop.
            HRMDifferenceAlgorithm differenceAlgorithm = new HRMDifferenceAlgorithm();
            differenceAlgorithm.CalculateDifferenceData(exper);

            HRMGeneTypeResultAlgotithm geneTypeAlgotithm = new HRMGeneTypeResultAlgotithm();
            geneTypeAlgotithm.CalculateGeneTypeResult(exper);

            context.Logger.Info("HRM Melt Analysis end.");
        }
    }

    internal class HRMAnalyzeAlgorithmContext : IHRMAnalyzeAlgorithmContext
    {
        /// <summary>
        /// Each context instance fetches the logger named "Analyze".
        /// </summary>
        private ILogger _logger = LogManager.Default.GetLogger("Analyze");

        /// <summary>
        /// Log information
        /// </summary>
        public ILogger Logger
        {
            get 
            {
                return _logger;
            }
        }

        /// <summary>
        /// Experimental data
        /// </summary>
        public Experiment Experiment { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exper"></param>
        public HRMAnalyzeAlgorithmContext(Experiment exper)
        {
            Experiment = exper;
        }
    }
}
