/*
 * Holds the working state of a Ct analysis over one Experiment: the calibrated fluorescence data,
 * the targets analysed so far and the one in progress. Callers first run CalibrateFlrData, then
 * SetCurrentTarget for each assay. That call builds the target's wells, baseline settings and
 * intensity series from the calibrated data and any imported standard curves. After fitting,
 * AcceptAnalyzedResult clears the experiment's stored Ct data and writes back every held target.
 * The S-curve result dictionary is shared by reference with the current target and is cleared
 * whenever the target changes.
 */
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Core
{
    public class CtAnalyzeAlgorithmContext : ICtAnalyzeAlgorithmContext
    {
        private ILogger _logger = LogManager.Default.GetLogger("Analyze");
        private readonly List<CtAnalyzedTarget> _analyzedTargets;
        private CtAnalyzedTarget _currentTarget;
        private IEnumerable<RawFlrData> _calibratedData;

        /// <summary>
        /// One dictionary for the whole context: every target receives this same reference, so
        /// clearing it in SetCurrentTarget also empties what the previous target holds.
        /// </summary>
        readonly Dictionary<AnalyzedWell, Alg01.SCurveFittingResult> _sCurveResults = new Dictionary<AnalyzedWell, Alg01.SCurveFittingResult>();

        public ILogger Logger
        {
            get { return _logger; }
        }

        public CtAnalyzeAlgorithmContext(Experiment exper)
        {
            Exper = exper;
            _analyzedTargets = new List<CtAnalyzedTarget>();
        }

        public IEnumerable<CtAnalyzedTarget> GetAllAnalyzedTargets()
        {
            return _analyzedTargets;
        }

        public Experiment Exper { get; private set; }

        public string DetectorName
        {
            get
            {
                return CurrentTarget == null ?
                    null : CurrentTarget.Assay.Detector.Name;
            }
        }

        public ICtAnalyzedTarget CurrentTarget
        {
            get { return _currentTarget; }
        }

        public Dictionary<AnalyzedWell, Alg01.SCurveFittingResult> SCurveResults
        {
            get { return _sCurveResults; }
        }

        public Calibration Calibration
        {
            get
            {
                return Exper.Calibration;
            }
        }

        /// <summary>
        /// Recalibrates on every call, replacing earlier data; it must run before
        /// GetCalibratedIntensities or SetCurrentTarget, which read _calibratedData.
        /// </summary>
        public void CalibrateFlrData(bool notCalibrateIfHasCalibrated = false)
        {
            var algCalibration = new CalibrationAlg();

            _calibratedData = algCalibration.Calibrate(Exper, CalibrationDataType.Quan);
        }

        /// <summary>
        /// Returns one value per calibrated record, in record order, for the given channel and
        /// well.
        /// </summary>
        public double[] GetCalibratedIntensities(int channelIndex, int wellIndex)
        {
            return _calibratedData.Select(x => x.Intensities[channelIndex][wellIndex]).ToArray();
        }

        /// <summary>
        /// Analysing an assay again replaces its earlier target, so the list holds one target per
        /// assay set here.
        /// </summary>
        public void SetCurrentTarget(Assay assay)
        {
            // 由于之前已经有了这个检测，则删除之
            var oldTarget =
                _analyzedTargets.FirstOrDefault(x => x.Assay == assay);
            if (oldTarget != null)
            {
                _analyzedTargets.Remove(oldTarget);
            }

            // 添加新的目标
            _currentTarget = new CtAnalyzedTarget(assay, Exper.Analysis.Setting.CtSetting.AlgorithmName, Exper.Analysis.Setting.StdCurveSetting);
            // The target is listed before its wells are prepared, so it stays in the list even
            // when preparation returns early.
            _analyzedTargets.Add(_currentTarget);

            // 设置Well
            PrepareTargetAnalysisData();
            // ready for calculating.
            _sCurveResults.Clear();
            _currentTarget.Logger = Logger;
            _currentTarget.SCurveResults = SCurveResults;
        }

        /// <summary>
        /// Clears every stored Ct setting, intensity and result first, so the experiment ends up
        /// with exactly the targets held here instead of a mix with older results.
        /// </summary>
        public void AcceptAnalyzedResult()
        {
            // 清除原来的CT结果
            Exper.Analysis.Setting.CtSetting.AssaySettings.Clear();
            Exper.Analysis.CtData.Intensities.Clear();
            Exper.Analysis.Result.ClearCtResult();

            foreach (var target in _analyzedTargets)
            {
                AcceptAnalyzedResult(target);
            }
        }



        /// <summary>
        /// Collects the plate wells whose tasks use the assay. When the experiment has quantitative
        /// results, it also copies the stored assay setting and each well's calibrated series,
        /// keyed by well index.
        /// </summary>
        private void PrepareTargetAnalysisData()
        {
            // 当前分析的目标
            var assay = CurrentTarget.Assay;
            // 其通道
            var channelIndex = CurrentTarget.ChannelIndex;
            // 加入排除孔之后，在原孔位存在Assay时
            var assayedWells =
                Exper.Plate.Wells.Where(
                    well => well.Tasks.Any(task => task.Assays.Any(x => x == assay)));

            foreach (var well in assayedWells)
            {
                CurrentTarget.Wells.Add(new AnalyzedWell(well, assay));
            }

            if (Exper.HasQuanResult())
            {
                var assaySetting = Exper.Analysis.Setting.CtSetting.AssaySettings.Find(assay, Exper.Experiment_Property.ExperimentType);

                CurrentTarget.CtSetting = assaySetting.DeepClone();

                foreach (var well in CurrentTarget.Wells)
                {
                    // Each series is a new array, so changes made through the target do not reach
                    // the calibrated records.
                    CurrentTarget.QuanIntensities.Add(well.WellIndex,
                        _calibratedData.Select(x => x.Intensities[channelIndex][well.WellIndex]).ToArray());
                }
            }

            // 使用导入的数据
            if (Exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
            {
                // 添加导入of stdCurve
                int plateWellCount = Exper.GetWellCount();
                var setting = Exper.Analysis.Setting.StdCurveSetting.ImportedSetting;
                var usedAssay = setting.UsedAssays.Find(DetectorName, channelIndex);
                // Without a usable imported assay the method stops here, leaving only the plate
                // wells.
                if (usedAssay == null || usedAssay.ImportedAssayId < 0)
                    return;
                var importedAssay = Exper.Analysis.Setting
                    .StdCurveSetting.ImportedSetting.GetImportedAssay(usedAssay);
                foreach (var curve in importedAssay.Curves)
                {
                    // Imported curves get indices past the plate's last well, plateWellCount plus
                    // the curve's extra index, so they never collide with real wells;
                    // AcceptAnalyzedResult splits results on the same boundary.
                    var well = new AnalyzedWell(
                        (short)(plateWellCount + setting.GetExWellIndex(usedAssay, curve)),
                        AssayTaskType.Standard, curve.Concentration);

                    CurrentTarget.Wells.Add(well);
                    // Imported curves keep their own fixed baseline window instead of the
                    // detector's automatic one.
                    CurrentTarget.CtSetting.WellSettings.Add(new WellBaselineSetting
                    {
                        WellIndex = well.WellIndex,
                        UseDetectorSetting = false,
                        AutomaticBaseline = false,
                        BaselineStart = curve.BaselineStart,
                        BaselineEnd = curve.BaselineEnd
                    });
                    CurrentTarget.QuanIntensities.Add(
                        well.WellIndex, curve.Intensities.Select(x => x).ToArray());
                }
            }
        }

        /// <summary>
        /// Writes one target's data back into the experiment; nothing is written unless the
        /// experiment has quantitative results.
        /// </summary>
        private void AcceptAnalyzedResult(CtAnalyzedTarget target)
        {
            var exper = Exper;
            // 获取当前检测
            string detectorName = target.Assay.Detector.Name;
            // First throws when no detector in the experiment has this name.
            var detector = exper.Detector_Collection.Where(x => x.Name == detectorName).First();

            int plateWellCount = exper.GetWellCount();
            byte channelIndex = target.ChannelIndex;
            AnalysisResult result = exper.Analysis.Result;

            if (exper.HasQuanResult())
            {
                // 添加Ct结果
                foreach (var well in target.Wells)
                {
                    var wcResult = new CtWcResult()
                    {
                        WellIndex = well.WellIndex,
                        ChannelIndex = target.ChannelIndex,
                        FittedCurve = well.FittedCurve,
                        Ct = well.Ct,
                        Concentration = well.Concentration
                    };

                    // Indices below plateWellCount are plate wells; higher ones are imported
                    // standard curves and go to ExWcResults.
                    if (wcResult.WellIndex < plateWellCount)
                    {
                        result.WcResults.Add(wcResult);
                    }
                    else
                    {
                        result.ExWcResults.Add(wcResult);
                    }
                }

                // 添加拟合得到的数据
                foreach (int wellIndex in target.QuanIntensities.Keys)
                {
                    exper.Analysis.CtData.SetIntensities(channelIndex, wellIndex, target.QuanIntensities[wellIndex]);
                }

                // ToArray snapshots the matches so they can be removed during the loop; dropping
                // imported-curve settings leaves only plate wells in the saved assay setting.
                foreach (var setting in target.CtSetting.WellSettings.Where(x => x.WellIndex >= plateWellCount).ToArray())
                {
                    target.CtSetting.WellSettings.Remove(setting);
                }

                // 添加最大基线设置
                exper.Analysis.Setting.CtSetting.AssaySettings.Add(target.CtSetting);
                // 添加标准曲线Ct结果
                if (exper.Experiment_Property.ExperimentType != ExperimentType.Genotyping)
                {
                    // Genotyping experiments store no standard-curve result.
                    exper.Analysis.Result.StandardResults.Add(target.StdCurveResult);
                }
                // Runs last, after this target's well results and setting are already in the
                // experiment.
                CtScResultHelper.Calculate(exper, target.Assay);
            }
        }
    }
}
