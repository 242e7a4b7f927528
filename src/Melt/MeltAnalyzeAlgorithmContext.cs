/*
 * Holds the state shared across one melt analysis run: the experiment, a logger, the calibrated
 * melt data and one analyzed target per assay, one of them current. CalibrateFlrData has to run
 * before SetCurrentTarget, because preparing a target copies the calibrated data. Setting a target
 * replaces any earlier target for the same assay. AcceptAnalyzedResult then publishes all targets'
 * results to the experiment.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Melt
{
    public class MeltAnalyzeAlgorithmContext : IMeltAnalyzeAlgorithmContext
    {
        #region ILogger

        private readonly ILogger _logger = LogManager.Default.GetLogger("Analyze");
        public ILogger Logger
        {
            get { return this._logger; }
        }

        #endregion

        #region Experiment

        public Experiment Experiment { get; private set; }

        #endregion

        #region DetectorName

        /// <summary>
        /// Returns null while no target is current, i.e. before the first SetCurrentTarget call.
        /// </summary>
        public string DetectorName
        {
            get
            {
                if (this.CurrentTarget != null)
                {
                    return this.CurrentTarget.Assay.Detector.Name;
                }
                return null;
            }
        }

        #endregion

        #region AnalyzedTargets

        private readonly List<MeltAnalyzedTarget> _analyzedTargets;

        #endregion

        #region CurrentTarget

        private MeltAnalyzedTarget _currentTarget;
        public IMeltAnalyzedTarget CurrentTarget
        {
            get { return this._currentTarget; }
        }

        #endregion

        #region GetAnalyzedTarget()

        /// <summary>
        /// Throws if the assay has never been set as current, since First then finds no match.
        /// </summary>
        public IMeltAnalyzedTarget GetAnalyzedTarget(Assay assay)
        {
            return this._analyzedTargets.First(x => x.Assay == assay);
        }

        #endregion

        #region CalibratedData

        private IEnumerable<RawFlrData> _calibratedData;

        #endregion

        #region Ctor(...)

        public MeltAnalyzeAlgorithmContext(Experiment exper)
        {
            this.Experiment = exper;

            this._analyzedTargets = new List<MeltAnalyzedTarget>();
        }

        #endregion
        #region CalibrateFlrData()

        public void CalibrateFlrData(bool notCalibrateIfHasCalibrated = false)
        {
            CalibrationAlg algorithm = new CalibrationAlg();
            this._calibratedData = algorithm.Calibrate(this.Experiment, CalibrationDataType.Melt);
        }

        #endregion

        #region SetCurrentTarget()

        public void SetCurrentTarget(Assay assay)
        {
            // Removing an earlier target for the same assay keeps one target per assay; the new
            // one goes to the end of the list, which changes the order results are accepted in.
            MeltAnalyzedTarget existsTarget = this._analyzedTargets.Where(x => x.Assay == assay).FirstOrDefault();
            if (existsTarget != null)
            {
                this._analyzedTargets.Remove(existsTarget);
            }
            this._currentTarget = new MeltAnalyzedTarget(assay, this.Experiment.Experiment_Property.ExperimentType)
            {
                Logger = this.Logger
            };

            this._analyzedTargets.Add(this._currentTarget);

            this.PrepareTargetAnalysisData();
        }

        #endregion

        #region AcceptAnalyzedResult()

        public void AcceptAnalyzedResult()
        {
            // The experiment's melt result is cleared first, so results from an earlier run do not
            // stay alongside the new ones; targets without a MeltResult are skipped.
            this.Experiment.Analysis.Result.MeltResult.Clear();
            foreach (MeltAnalyzedTarget target in this._analyzedTargets)
            {
                this.AcceptAnalyzedResult(target);
            }
        }

        private void AcceptAnalyzedResult(IMeltAnalyzedTarget target)
        {
            if (target.MeltResult != null)
            {
                this.Experiment.Analysis.Result.MeltResult.AssayResults.Add(target.MeltResult);
            }
        }

        #endregion

        #region PrepareTargetAnalysisData()
        private void PrepareTargetAnalysisData()
        {
            Assay assay = this.CurrentTarget.Assay;
            byte channelIndex = this.CurrentTarget.ChannelIndex;

			// A well is included when any of its tasks lists the assay, so a well with several
			// matching tasks is still added once.
			foreach (Well well in this.Experiment.Plate.Wells.Where(well => well.Tasks.Any((DetectorTask task) => task.Assays.Any(x => x == assay))))
			{
                this.CurrentTarget.Wells.Add(new AnalyzedWell(well, assay));
            }

            this.CurrentTarget.MeltSetting = this.Experiment.Analysis.Setting.MeltSetting;

			// ToArray gives each target its own array, so replacing entries in one target's
			// MeltData does not affect the others.
			this.CurrentTarget.MeltData = this._calibratedData.ToArray();
		}

		#endregion
	}
}
