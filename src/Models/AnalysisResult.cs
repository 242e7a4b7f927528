/*
 * Holds what an analysis produces for an experiment: per-well Ct results and curves, replicate
 * statistics, standard curves, relative quantities, melt and HRM curves, and SNP genotype calls.
 * AnalysisResult creates every collection in its constructor and exposes them through private
 * setters, so callers fill and clear the same instances rather than replacing them. Results are
 * matched to wells and channels by WellIndex and ChannelIndex.
 */
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Unknown comes first, so a genotype never assigned, as on a new HRMWcResult or SnpWdResult,
    /// reads as Unknown.
    /// </summary>
    public enum SnpGenotype
    {
        Unknown,

        NoDetected,

        HomozygoteXCall,

        HomozygoteYCall,

        Heterozygote,

        HOMO_WT,

        HOMO_MUT,

        HETE,

        NONE
    }

    public class AnalysisResult
    {
        /// <summary>
        /// Every collection is created here, so no result property is ever null on a new result.
        /// </summary>
        public AnalysisResult()
        {
            // Plate wells and imported standard curves get separate lists, so their Ct results
            // never mix; the tests expect ten entries in ExWcResults for ten imported curves.
            WcResults = new CtWcResultCollection();
            ExWcResults = new CtWcResultCollection();
            ScResults = new List<CtScResult>();
            StandardResults = new List<StandardCurveResult>();
            RqResult = new RqResult();
            MeltResult = new MeltResult();
            HRMResult = new HRMResult();
            SnpResult = new SnpResult();
        }

        /// <summary>
        /// Ct results of the plate's wells.
        /// </summary>
        public CtWcResultCollection WcResults { get; private set; }

        /// <summary>
        /// Ct results of imported standard curves.
        /// </summary>
        public CtWcResultCollection ExWcResults { get; private set; }

        /// <summary>
        /// Replicate statistics per standard level and per sample.
        /// </summary>
        public List<CtScResult> ScResults { get; private set; }

        public List<StandardCurveResult> StandardResults { get; private set; }

        public RqResult RqResult { get; private set; }

        public MeltResult MeltResult { get; private set; }

        public HRMResult HRMResult { get; private set; }

        public SnpResult SnpResult { get; private set; }

        /// <summary>
        /// Only Ct outputs are cleared; relative-quantity, melt, HRM and SNP results stay as they
        /// were.
        /// </summary>
        public void ClearCtResult()
        {
            WcResults.Clear();
            ExWcResults.Clear();
            ScResults.Clear();
            StandardResults.Clear();
        }

        public CtWcResult GetWcResult(short wellIndex, int channelIndex)
        {
            // Returns the first result for that well and channel, or null when none was added. The
            // byte ChannelIndex widens to int for the comparison, so a channelIndex below 0 or
            // above 255 never matches.
            return WcResults.FirstOrDefault(x => x.WellIndex == wellIndex && x.ChannelIndex == channelIndex);
        }
    }

    /// <summary>
    /// The analysed amplification curve of each channel and well.
    /// </summary>
    public class CtData
    {
        public CtData()
        {
            // Keyed by channel and well together, so one well holds a separate curve on each
            // channel.
            Intensities = new Dictionary<(int ChannelIndex, int WellIndex), double[]>();
        }

        public Dictionary<(int ChannelIndex, int WellIndex), double[]> Intensities { get; private set; }

        public void SetIntensities(byte channelIndex, int wellIndex, double[] intensities)
        {
            // channelIndex is a byte here but an int in GetIntensities; both widen into the same
            // int key, so a curve stored on channel 1 is found on channel 1. Assigning through the
            // indexer replaces an existing curve instead of throwing.
            Intensities[(channelIndex, wellIndex)] = intensities;
        }

        public double[] GetIntensities(int channelIndex, short wellIndex)
        {
            // A channel and well pair that was never stored throws KeyNotFoundException rather
            // than returning null.
            return Intensities[(channelIndex, wellIndex)];
        }

        public int GetCycleCount()
        {
            // Takes the length of whichever curve comes first, so it assumes all stored curves
            // share one cycle count. Returns 0 when nothing is stored.
            return Intensities.Count == 0 ? 0 : Intensities.First().Value.Length;
        }
    }

    /// <summary>
    /// Adds no members to List&lt;CtWcResult&gt;; WcResults and ExWcResults both use it.
    /// </summary>
    public class CtWcResultCollection : List<CtWcResult>
    {
    }

    /// <summary>
    /// Ct result of one well on one channel; Ct is 0 when there is none.
    /// </summary>
    public class CtWcResult
    {
        public short WellIndex { get; set; }

        public byte ChannelIndex { get; set; }

        public FittedCurve FittedCurve { get; set; }

        public double Ct { get; set; }

        /// <summary>
        /// Stays 0 unless the analysis sets it; the tests expect 0 for a well without a Ct.
        /// </summary>
        public double Concentration { get; set; }
    }

    /// <summary>
    /// Mean and SD of the replicates of one standard level or sample.
    /// </summary>
    public class CtScResult
    {
        /// <summary>
        /// Name, assay and task type are fixed at construction; the statistics are filled in
        /// afterwards.
        /// </summary>
        public CtScResult(string name, Assay assay, AssayTaskType taskType)
        {
            Name = name;
            Assay = assay;
            TaskType = taskType;
        }

        public string Name { get; private set; }

        public Assay Assay { get; private set; }

        public AssayTaskType TaskType { get; private set; }

        public short WellCount { get; set; }

        public double CtMean { get; set; }

        public double CtSD { get; set; }

        public double ConcentrationMean { get; set; }

        public double ConcentrationSD { get; set; }
    }

    /// <summary>
    /// Ct = Slop * log10(concentration) + Intercept.
    /// </summary>
    public class StandardCurveResult
    {
        public StandardCurveResult(Assay assay)
        {
            Assay = assay;
        }

        public Assay Assay { get; private set; }

        /// <summary>
        /// The tests expect 5 for five levels run in duplicate, so this counts levels, not wells.
        /// </summary>
        public short NumberOfValidStandard { get; set; }

        /// <summary>
        /// With Slop -3.32 and Intercept 36, a concentration of 1e4 gives Ct 36 - 3.32 × 4 = 22.72.
        /// Reading back, concentration = 10^((Ct - Intercept) / Slop).
        /// </summary>
        public double Slop { get; set; }

        public double Intercept { get; set; }

        public double Error { get; set; }

        /// <summary>
        /// Its sign follows Slop, so a falling dilution line gives a value near -1.
        /// </summary>
        public double Correlation { get; set; }
    }

    public class RqResult
    {
        public RqResult()
        {
            SdResults = new RqSdResultCollection();
        }

        public RqSdResultCollection SdResults { get; private set; }

        /// <summary>
        /// Empties SdResults only; AnalysisResult.ClearCtResult never calls this, nor
        /// MeltResult.Clear.
        /// </summary>
        public void Clear()
        {
            SdResults.Clear();
        }
    }

    public class RqSdResultCollection : List<RqSdResult>
    {
        /// <summary>
        /// Appends every result of another collection, keeping their order.
        /// </summary>
        public void Add(RqSdResultCollection results)
        {
            AddRange(results);
        }
    }

    /// <summary>
    /// Relative quantity of one sample for one target gene; Avg is the RQ, Min and Max its
    /// error bars.
    /// </summary>
    public class RqSdResult
    {
        public RqSdResult(string sampleId, string detectorName)
        {
            SampleId = sampleId;
            DetectorName = detectorName;
        }

        public string SampleId { get; private set; }

        public string DetectorName { get; private set; }

        public bool IsStandardComparison { get; set; }

        public double DeltaCtMean { get; set; }

        public double DeltaCtSD { get; set; }

        public double DeltaDeltaCt { get; set; }

        public double NormalizedQuantityMean { get; set; }

        public double NormalizedQuantityStdDev { get; set; }

        public double Avg { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }
    }

    public class MeltResult
    {
        public MeltResult()
        {
            AssayResults = new MeltAssayResultCollection();
        }

        public MeltAssayResultCollection AssayResults { get; private set; }

        public void Clear()
        {
            AssayResults.Clear();
        }
    }

    public class MeltAssayResultCollection : List<MeltAssayResult>
    {
    }

    public class MeltAssayResult
    {
        /// <summary>
        /// A new result has PeakThreshold -1, which asks for the automatic threshold.
        /// </summary>
        public MeltAssayResult(string detectorName, byte channelIndex)
        {
            DetectorName = detectorName;
            ChannelIndex = channelIndex;
            PeakThreshold = -1;
            WcResults = new List<MeltWcResult>();
        }

        public string DetectorName { get; private set; }

        public byte ChannelIndex { get; private set; }

        public double PeakThreshold { get; set; }

        public List<MeltWcResult> WcResults { get; private set; }
    }

    /// <summary>
    /// Melt curve of one well: smoothed intensities from StartTemp to EndTemp, the derivative
    /// curve and its peaks.
    /// </summary>
    public class MeltWcResult
    {
        public MeltWcResult(byte channelIndex, short wellIndex)
        {
            ChannelIndex = channelIndex;
            WellIndex = wellIndex;
        }

        public short WellIndex { get; private set; }

        public byte ChannelIndex { get; private set; }

        public double[] Intensities { get; set; }

        public double StartTemp { get; set; }

        public double EndTemp { get; set; }

        public double[] Derivatives { get; set; }

        public MeltPeakInfo[] Peaks { get; set; }

        public byte ValidPeakCount { get; set; }
    }

    public class MeltPeakInfo
    {
        public double Temp { get; set; }

        public double Derivative { get; set; }
    }

    public class HRMResult
    {
        public HRMResult()
        {
            AssayResults = new HRMAssayResultCollection();
        }

        public HRMAssayResultCollection AssayResults { get; private set; }
    }

    public class HRMAssayResultCollection : List<HRMAssayResult>
    {
    }

    public class HRMAssayResult
    {
        public HRMAssayResult(string detectorName, byte channelIndex, double peakThreshold)
        {
            DetectorName = detectorName;
            ChannelIndex = channelIndex;
            PeakThreshold = peakThreshold;
            HRMWcResults = new List<HRMWcResult>();
        }

        public string DetectorName { get; private set; }

        public byte ChannelIndex { get; private set; }

        /// <summary>
        /// Fixed at construction, unlike MeltAssayResult.PeakThreshold, which can be reassigned.
        /// </summary>
        public double PeakThreshold { get; private set; }

        public List<HRMWcResult> HRMWcResults { get; private set; }
    }

    /// <summary>
    /// HRM curves of one well: aligned (0 to 100) against TempData, the difference from the
    /// reference well, and the genotype.
    /// </summary>
    public class HRMWcResult
    {
        public HRMWcResult(short wellIndex, string detectorName, byte channelIndex)
        {
            WellIndex = wellIndex;
            DetectorName = detectorName;
            ChannelIndex = channelIndex;
        }

        public short WellIndex { get; private set; }

        public string DetectorName { get; private set; }

        public byte ChannelIndex { get; private set; }

        public double[] AlignedData { get; set; }

        public double[] TempData { get; set; }

        public double[] DifferenceData { get; set; }

        public SnpGenotype Genotype { get; set; }
    }

    public class SnpResult
    {
        public SnpResult()
        {
            WdResults = new List<SnpWdResult>();
        }

        public List<SnpWdResult> WdResults { get; private set; }
    }

    /// <summary>
    /// Genotype call of one well; Data holds the X and Y values it was called from.
    /// </summary>
    public class SnpWdResult
    {
        public SnpWdResult(string detectorName, short wellIndex)
        {
            DetectorName = detectorName;
            WellIndex = wellIndex;
        }

        public string DetectorName { get; private set; }

        public short WellIndex { get; private set; }

        public double[] Data { get; set; }

        public SnpGenotype Genotype { get; set; }

        /// <summary>
        /// True when the genotype was set by hand.
        /// </summary>
        public bool IsManual { get; set; }
    }
}
