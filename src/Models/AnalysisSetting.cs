using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    public enum RqAnalysisAlgorithm
    {
        DeltaDeltaCt,

        StandardCurve
    }

    public enum SnpAnalysisDataKind
    {
        Relative,

        Fluorescence,

        Ct
    }

    public class AnalysisSetting
    {
        public AnalysisSetting()
        {
            CtSetting = new CtAnalysisSetting();
            StdCurveSetting = new StandardCurveSetting();
            RqSetting = new RqAnalysisSetting();
            MeltSetting = new MeltAnalysisSetting();
            HRMSetting = new HRMAnalysisSetting();
            SnpSetting = new SnpAnalysisSetting();
        }

        public CtAnalysisSetting CtSetting { get; set; }

        public StandardCurveSetting StdCurveSetting { get; set; }

        public RqAnalysisSetting RqSetting { get; set; }

        public MeltAnalysisSetting MeltSetting { get; set; }

        public HRMAnalysisSetting HRMSetting { get; set; }

        public SnpAnalysisSetting SnpSetting { get; set; }
    }

    public class CtAnalysisSetting
    {
        public CtAnalysisSetting()
        {
            AlgorithmName = "Default";
            UsedStages = new int[0];
            AssaySettings = new CtAssayAnalysisSettingCollection();
        }

        /// <summary>
        /// Name of the registered Ct algorithm to use.
        /// </summary>
        public string AlgorithmName { get; set; }

        /// <summary>
        /// Indices of the run stages whose readings are analysed.
        /// </summary>
        public int[] UsedStages { get; set; }

        public CtAssayAnalysisSettingCollection AssaySettings { get; private set; }
    }

    public class CtAssayAnalysisSettingCollection : List<CtAssayAnalysisSetting>
    {
        public CtAssayAnalysisSetting Find(Assay assay, ExperimentType experimentType)
        {
            return this.FirstOrDefault(x => x.Assay == assay);
        }

        public CtAssayAnalysisSettingCollection DeepClone()
        {
            var clone = new CtAssayAnalysisSettingCollection();
            clone.AddRange(this.Select(x => x.DeepClone()));
            return clone;
        }
    }

    /// <summary>
    /// Threshold and baselines of one assay.
    /// </summary>
    public class CtAssayAnalysisSetting
    {
        public CtAssayAnalysisSetting(Assay assay)
        {
            Assay = assay;
            WellSettings = new WellBaselineSettingCollection();
        }

        public Assay Assay { get; private set; }

        public bool AutomaticBaseline { get; set; }

        public bool AutomaticThreshold { get; set; }

        public double Threshold { get; set; }

        public WellBaselineSettingCollection WellSettings { get; set; }

        /// <summary>
        /// Copies the values and the well settings; the assay is shared.
        /// </summary>
        public CtAssayAnalysisSetting DeepClone()
        {
            var clone = (CtAssayAnalysisSetting)MemberwiseClone();
            clone.WellSettings = new WellBaselineSettingCollection();
            clone.WellSettings.AddRange(WellSettings.Select(x => (WellBaselineSetting)x.Clone()));
            return clone;
        }
    }

    public class WellBaselineSettingCollection : List<WellBaselineSetting>
    {
        public WellBaselineSetting Find(short wellIndex)
        {
            return this.FirstOrDefault(x => x.WellIndex == wellIndex);
        }
    }

    /// <summary>
    /// Baseline cycles of one well, 1-based and inclusive.
    /// </summary>
    public class WellBaselineSetting
    {
        public short WellIndex { get; set; }

        public bool UseDetectorSetting { get; set; }

        public bool AutomaticBaseline { get; set; }

        public int BaselineStart { get; set; }

        public int BaselineEnd { get; set; }

        internal object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class StandardCurveSetting
    {
        public StandardCurveSetting()
        {
            ImportedSetting = new ImportedStdCurveSetting();
        }

        /// <summary>
        /// True to take the standards from ImportedSetting instead of the plate.
        /// </summary>
        public bool IsUsedImportedSetting { get; set; }

        public ImportedStdCurveSetting ImportedSetting { get; private set; }
    }

    /// <summary>
    /// Standard curves imported from other experiments, and which of them each assay uses.
    /// </summary>
    public class ImportedStdCurveSetting
    {
        public ImportedStdCurveSetting()
        {
            UsedAssays = new ImportedStdCurveUsedAssayCollection();
            ImportedAssays = new List<ImportedStdCurveAssay>();
        }

        public ImportedStdCurveUsedAssayCollection UsedAssays { get; private set; }

        public List<ImportedStdCurveAssay> ImportedAssays { get; private set; }

        public ImportedStdCurveAssay GetImportedAssay(ImportedStdCurveUsedAssay usedAssay)
        {
            return ImportedAssays.FirstOrDefault(x => x.AssayId == usedAssay.ImportedAssayId);
        }

        /// <summary>
        /// Numbers the curves of all used assays one after another, so each curve of each used
        /// assay gets its own index; -1 when the curve is not used.
        /// </summary>
        public int GetExWellIndex(ImportedStdCurveUsedAssay usedAssay, ImportedStdCurveItem curve)
        {
            int offset = 0;
            foreach (var item in UsedAssays)
            {
                var importedAssay = GetImportedAssay(item);
                if (importedAssay == null)
                    continue;
                if (item == usedAssay)
                    return importedAssay.Curves.Contains(curve) ? offset + importedAssay.Curves.IndexOf(curve) : -1;
                offset += importedAssay.Curves.Count;
            }
            return -1;
        }
    }

    public class ImportedStdCurveUsedAssayCollection : List<ImportedStdCurveUsedAssay>
    {
        public ImportedStdCurveUsedAssay Find(Assay assay)
        {
            return Find(assay.Detector.Name, assay.ChannelIndex);
        }

        public ImportedStdCurveUsedAssay Find(string detectorName, byte channelIndex)
        {
            return this.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == channelIndex);
        }

        public ImportedStdCurveUsedAssayCollection DeepClone()
        {
            var clone = new ImportedStdCurveUsedAssayCollection();
            clone.AddRange(this.Select(x => (ImportedStdCurveUsedAssay)x.Clone()));
            return clone;
        }
    }

    /// <summary>
    /// An assay of this experiment and the imported assay (-1 for none) it takes its standards
    /// from.
    /// </summary>
    public class ImportedStdCurveUsedAssay
    {
        public string DetectorName { get; set; }

        public byte ChannelIndex { get; set; }

        public string AssayName { get; set; }

        public int ImportedAssayId { get; set; }

        internal object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class ImportedStdCurveAssay
    {
        public ImportedStdCurveAssay()
        {
            Curves = new List<ImportedStdCurveItem>();
        }

        public short AssayId { get; set; }

        public string DetectorName { get; set; }

        public string DyeName { get; set; }

        public string AssayName { get; set; }

        public List<ImportedStdCurveItem> Curves { get; private set; }
    }

    /// <summary>
    /// One standard's calibrated curve with its known concentration and baseline cycles.
    /// </summary>
    public class ImportedStdCurveItem
    {
        public double Concentration { get; set; }

        public double[] Intensities { get; set; }

        public short BaselineStart { get; set; }

        public short BaselineEnd { get; set; }
    }

    public class RqAnalysisSetting
    {
        public RqAnalysisSetting()
        {
            EndogenousControls = new List<string>();
            ConfidenceLevel = 95;
        }

        public RqAnalysisAlgorithm Algorithm { get; set; }

        /// <summary>
        /// Sample that the others are compared with.
        /// </summary>
        public string ReferenceSampleId { get; set; }

        /// <summary>
        /// Names of the reference-gene detectors.
        /// </summary>
        public List<string> EndogenousControls { get; private set; }

        /// <summary>
        /// Error bars of this many standard deviations; 0 to use ConfidenceLevel instead.
        /// </summary>
        public int StandardDeviations { get; set; }

        /// <summary>
        /// Percent: 95, 97, 99, 99.5, 99.7 or 99.9.
        /// </summary>
        public double ConfidenceLevel { get; set; }

        public bool IsEndogenousControl(string detectorName)
        {
            return EndogenousControls.Contains(detectorName);
        }
    }

    public class MeltAnalysisSetting
    {
        public MeltAnalysisSetting()
        {
            UsedStageIndex = -1;
            AssaySettings = new MeltAssayAnalysisSettingCollection();
        }

        /// <summary>
        /// Index of the melt stage analysed, -1 for none.
        /// </summary>
        public short UsedStageIndex { get; set; }

        public MeltAssayAnalysisSettingCollection AssaySettings { get; private set; }
    }

    public class MeltAssayAnalysisSettingCollection : List<MeltAssayAnalysisSetting>
    {
        public MeltAssayAnalysisSetting Find(Assay assay, ExperimentType experimentType)
        {
            return this.FirstOrDefault(x => x.Assay == assay);
        }

        public MeltAssayAnalysisSettingCollection DeepClone()
        {
            var clone = new MeltAssayAnalysisSettingCollection();
            clone.AddRange(this.Select(x => (MeltAssayAnalysisSetting)x.Clone()));
            return clone;
        }
    }

    /// <summary>
    /// The setting of one assay's melt or HRM analysis, matched by detector name and channel.
    /// </summary>
    public abstract class AssayAnalysisSetting
    {
        protected AssayAnalysisSetting(Assay assay)
        {
            Assay = assay;
        }

        public Assay Assay { get; private set; }

        public string DetectorName
        {
            get { return Assay.Detector.Name; }
        }

        public byte ChannelIndex
        {
            get { return Assay.ChannelIndex; }
        }

        public bool Used { get; set; }

        internal object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Peak settings of one melt assay; Used selects Gaussian peak fitting over the modelled
    /// melting curve.
    /// </summary>
    public class MeltAssayAnalysisSetting : AssayAnalysisSetting
    {
        public MeltAssayAnalysisSetting(Assay assay)
            : base(assay)
        {
        }

        public double MinTm { get; set; }

        public double MaxWidth { get; set; }

        public double MinWidth { get; set; }

        public double PeakSpace { get; set; }

        public double PeakCloseFactor { get; set; }

        public double MinTem { get; set; }

        public double MaxTem { get; set; }
    }

    public class HRMAnalysisSetting
    {
        public HRMAnalysisSetting()
        {
            HRMAssaySettings = new HRMAssayAnalysisSettingCollection();
        }

        public HRMAssayAnalysisSettingCollection HRMAssaySettings { get; private set; }

        /// <summary>
        /// Well whose aligned curve the difference curves are taken against.
        /// </summary>
        public short ReferenceWellIndex { get; set; }
    }

    public class HRMAssayAnalysisSettingCollection : List<HRMAssayAnalysisSetting>
    {
        public HRMAssayAnalysisSettingCollection DeepClone()
        {
            var clone = new HRMAssayAnalysisSettingCollection();
            clone.AddRange(this.Select(x => (HRMAssayAnalysisSetting)x.Clone()));
            return clone;
        }
    }

    /// <summary>
    /// Pre- and post-melt regions of one HRM assay; Used detects them automatically.
    /// </summary>
    public class HRMAssayAnalysisSetting : AssayAnalysisSetting
    {
        public HRMAssayAnalysisSetting(Assay assay)
            : base(assay)
        {
        }

        public double PreMeltStart { get; set; }

        public double PreMeltStop { get; set; }

        public double PostMeltStart { get; set; }

        public double PostMeltStop { get; set; }
    }

    public class SnpAnalysisSetting
    {
        public SnpAnalysisSetting()
        {
            DetectorSettings = new SnpDetectorAnalysisSettingCollection();
        }

        public SnpDetectorAnalysisSettingCollection DetectorSettings { get; private set; }

        public SnpDetectorAnalysisSetting FindSetting(string detectorName)
        {
            return DetectorSettings.FirstOrDefault(x => x.DetectorName == detectorName);
        }
    }

    public class SnpDetectorAnalysisSettingCollection : List<SnpDetectorAnalysisSetting>
    {
        public SnpDetectorAnalysisSettingCollection DeepClone()
        {
            var clone = new SnpDetectorAnalysisSettingCollection();
            clone.AddRange(this.Select(x => (SnpDetectorAnalysisSetting)x.Clone()));
            return clone;
        }
    }

    /// <summary>
    /// Genotyping settings of one detector: its first assay is the X allele, its second the Y
    /// allele.
    /// </summary>
    public class SnpDetectorAnalysisSetting
    {
        public string DetectorName { get; set; }

        public string tubeName { get; set; }

        public SnpAnalysisDataKind DataKind { get; set; }

        public bool IsKeepManualCalls { get; set; }

        /// <summary>
        /// 0-based cycle whose fluorescence is called.
        /// </summary>
        public int CycleIndex { get; set; }

        public double XCtThreshold { get; set; }

        public double YCtThreshold { get; set; }

        internal object Clone()
        {
            return MemberwiseClone();
        }
    }
}
