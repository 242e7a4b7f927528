using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    public enum ExperimentType
    {
        Quantification,

        QuantiPlex,

        SnpScanning,

        HRM,

        Genotyping
    }

    public enum RunStatus
    {
        Idle,

        Running
    }

    /// <summary>
    /// One experiment: plate, detectors and dyes, run program, raw data, calibration data and
    /// analysis.
    /// </summary>
    public class Experiment
    {
        /// <summary>
        /// Creates an experiment whose plate has wellCount positions.
        /// </summary>
        public Experiment(int wellCount)
        {
            Experiment_Property = new ExperimentProperty();
            Plate = new Plate(wellCount);
            Detector_Collection = new List<Detector>();
            Dye_Collection = new DyeCollection();
            Run_Program = new RunProgram();
            RuntimeInfo = new RuntimeInfo();
            RawData = new List<RawFlrData>();
            Calibration = new Calibration();
            GainSetting = new GainSetting();
            Analysis = new ExperimentAnalysis();
        }

        public ExperimentProperty Experiment_Property { get; set; }

        public Plate Plate { get; set; }

        public List<Detector> Detector_Collection { get; set; }

        public DyeCollection Dye_Collection { get; set; }

        public RunProgram Run_Program { get; set; }

        public RuntimeInfo RuntimeInfo { get; set; }

        public RunStatus RunState { get; set; }

        /// <summary>
        /// Raw readings in the order they were taken, one record per cycle or melt point.
        /// </summary>
        public List<RawFlrData> RawData { get; set; }

        public Calibration Calibration { get; set; }

        public GainSetting GainSetting { get; set; }

        public ExperimentAnalysis Analysis { get; set; }

        /// <summary>
        /// True when there is raw data in the stages used for Ct analysis.
        /// </summary>
        public bool HasQuanResult()
        {
            return RawData.Any(x => Analysis.Setting.CtSetting.UsedStages.Contains(x.StageIndex));
        }

        /// <summary>
        /// True when there is raw data in the stage used for melt analysis.
        /// </summary>
        public bool HasMeltResult()
        {
            return RawData.Any(x => x.StageIndex == Analysis.Setting.MeltSetting.UsedStageIndex);
        }

        public List<Assay> GetPlateUsedAssays()
        {
            return Plate.GetUsedAssays();
        }

        /// <summary>
        /// The number of channels in the raw data.
        /// </summary>
        public int GetValidChannelCount()
        {
            return RawData.Count == 0 ? 0 : RawData[0].RawIntensities.Length;
        }

        public int GetWellCount()
        {
            return Plate.Wells.Count;
        }

        /// <summary>
        /// The assay of a well on a 0-based channel. Indices at or past the well count are the
        /// imported standard curves, numbered by GetExWellIndex.
        /// </summary>
        public Assay GetAssay(int wellIndex, int channelIndex)
        {
            if (wellIndex < GetWellCount())
            {
                return Plate.Wells[wellIndex].FindAssayTasks(x => x.ChannelIndex == channelIndex).Select(x => x.Assay).FirstOrDefault();
            }

            var setting = Analysis.Setting.StdCurveSetting.ImportedSetting;
            foreach (var usedAssay in setting.UsedAssays.Where(x => x.ChannelIndex == channelIndex))
            {
                var importedAssay = setting.GetImportedAssay(usedAssay);
                if (importedAssay != null && importedAssay.Curves.Any(x => GetWellCount() + setting.GetExWellIndex(usedAssay, x) == wellIndex))
                {
                    return Detector_Collection.First(x => x.Name == usedAssay.DetectorName).Assays.First(x => x.ChannelIndex == channelIndex);
                }
            }
            return null;
        }
    }

    public class ExperimentProperty
    {
        public ExperimentType ExperimentType { get; set; }

        /// <summary>
        /// Name of the passive reference dye, empty when none is used.
        /// </summary>
        public string PassiveReferenceDyeName { get; set; }
    }

    public class RuntimeInfo
    {
        public int CycleCount { get; set; }
    }

    /// <summary>
    /// Analysis settings, results and the analysed Ct curves of an experiment.
    /// </summary>
    public class ExperimentAnalysis
    {
        public ExperimentAnalysis()
        {
            Setting = new AnalysisSetting();
            Result = new AnalysisResult();
            CtData = new CtData();
        }

        public AnalysisSetting Setting { get; set; }

        public AnalysisResult Result { get; set; }

        public CtData CtData { get; set; }
    }
}
