/*
 * Runs the analysis steps that suit a given change. The reason fixed at construction selects
 * either a narrow re-run (SNP, melt peak count plus HRM, or HRM difference data) or the full
 * pipeline in ExecuteNormal. The full pipeline first runs quantitation steps when the experiment
 * has quantitation results, then melt steps when it has melt results. At each stage the experiment
 * type decides which type-specific algorithms follow.
 */
using PellaRa.LineGene.Algorithms.HRM;
using PellaRa.LineGene.Algorithms.Melt;
using PellaRa.LineGene.Algorithms.Relative;
using PellaRa.LineGene.Algorithms.Snp;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    class AnalysisAlgorithmController : IAnalysisAlgorithm
    {
        /// <summary>
        /// Fixed for the controller's lifetime, so one instance always performs the same kind of
        /// run.
        /// </summary>
        public readonly AnalysisReason Reason;

        public AnalysisAlgorithmController(AnalysisReason reason)
        {
            Reason = reason;
        }

        public void Execute(Experiment exper)
        {
            if (Reason == AnalysisReason.SnpCycleChanged)
            {
                new SnpAnalysisAlgorithm { AnalysisReason = SnpAnalysisReason.CycleChanged }.Execute(exper);
            }
            else if (Reason == AnalysisReason.SnpSettingChanged)
            {
                new SnpAnalysisAlgorithm { AnalysisReason = SnpAnalysisReason.SnpSettingChanged }.Execute(exper);
            }
            else if (Reason == AnalysisReason.MeltThresholdChanged)
            {
                // Peak counting runs first, and HRM analysis follows only for HRM experiments;
                // other experiment types stop after the recount.
                new MeltPeakCountAlgorithm().Execute(exper);
                if (exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
                    new HRMAnalysisAlgorithm().Execute(exper);
            }
            else if (Reason == AnalysisReason.PrePostMeltRegionChanged)
            {
                // Only the HRM difference data is recomputed; no other algorithm runs for this
                // reason.
                new HRMDifferenceAlgorithm().CalculateDifferenceData(exper);
            }
            else
                ExecuteNormal(exper);
        }

        private void ExecuteNormal(Experiment exper)
        {
            // The Ct algorithm is looked up by the name stored in the Ct settings and runs before
            // the relative or SNP step.
            if (exper.HasQuanResult())
            {
                (AlgorithmManager.Analysis as IAnalysisAlgorithmManagerEx).GetCtAlgorithm(exper.Analysis.Setting.CtSetting.AlgorithmName).Execute(exper);

                if (exper.Experiment_Property.ExperimentType == ExperimentType.QuantiPlex)
                {
                    new RelativeAnalysisAlgorithm().Execute(exper);
                }
                else if (exper.Experiment_Property.ExperimentType == ExperimentType.SnpScanning)
                {
                    new SnpAnalysisAlgorithm().Execute(exper);
                }
            }

            if (exper.HasMeltResult())
            {
                new MeltAnalysisAlgorithm().Execute(exper);
                if (exper.Experiment_Property.ExperimentType == ExperimentType.SnpScanning)
                {
                    new SnpMeltAnalysisAlgorithm().Execute(exper);
                }
                if (exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
                    new HRMAnalysisAlgorithm().Execute(exper);
            }
        }
    }
}
