using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    public enum RunStageType
    {
        Normal,

        Scan,

        Melting,

        Infinite,

        Gel49
    }

    public class RunProgram
    {
        public RunProgram()
        {
            Stages = new List<RunStage>();
        }

        public List<RunStage> Stages { get; private set; }
    }

    public class RunStage
    {
        public RunStage()
        {
            Steps = new List<RunStep>();
        }

        public RunStageType StageType { get; set; }

        public int CycleCount { get; set; }

        public List<RunStep> Steps { get; private set; }

        /// <summary>
        /// True when a dissociation step is run in increments of its StepTemp.
        /// </summary>
        public bool StepTempStat { get; set; }

        /// <summary>
        /// Hold time of each increment of a stepped melt.
        /// </summary>
        public int StepHoldingSeconds { get; set; }
    }

    public class RunStep
    {
        public double TargetTemp { get; set; }

        public int HoldingSeconds { get; set; }

        /// <summary>
        /// Degrees per second; 0 means as fast as possible.
        /// </summary>
        public double RampRate { get; set; }

        public bool IsScan { get; set; }

        public bool IsDissociation { get; set; }

        /// <summary>
        /// Temperature increment per cycle (extension) or per melt step.
        /// </summary>
        public double? StepTemp { get; set; }

        public double? ExtionTargetTemp { get; set; }

        public int? ExtionBeginCycle { get; set; }

        public RunStep DeepClone()
        {
            return (RunStep)MemberwiseClone();
        }
    }

    /// <summary>
    /// Raw buffer of one channel read during a run.
    /// </summary>
    public class RunChannelFlr
    {
        public double[] Flrs { get; set; }
    }

    public static class AppConsts
    {
        /// <summary>
        /// Raw samples per well in the instrument's buffer.
        /// </summary>
        public const int RawFlrCount = 8;

        /// <summary>
        /// Set by the application; version 4 sends each reading as a high and a low part.
        /// </summary>
        public static int InstrumentVersion { get; set; }
    }

    /// <summary>
    /// One reading of the whole plate: intensities indexed [channelIndex][wellIndex].
    /// </summary>
    public class RawFlrData
    {
        /// <summary>
        /// Intensities start as a copy of the raw intensities, and every channel at the block
        /// temperature.
        /// </summary>
        public RawFlrData(short stageIndex, int cycleIndex, double temp, double[][] rawIntensities)
        {
            StageIndex = stageIndex;
            CycleIndex = cycleIndex;
            Temp = temp;
            RawIntensities = rawIntensities;
            Intensities = rawIntensities.Select(x => x.ToArray()).ToArray();
            ChannelTemp = rawIntensities.Select(x => temp).ToArray();
            IsCalibrated = new bool[rawIntensities.Length];
        }

        public short StageIndex { get; set; }

        public int CycleIndex { get; set; }

        /// <summary>
        /// Block temperature.
        /// </summary>
        public double Temp { get; set; }

        public double[] ChannelTemp { get; set; }

        public double[][] RawIntensities { get; set; }

        public double[][] Intensities { get; set; }

        public bool[] IsCalibrated { get; set; }

        public RawFlrData DeepClone()
        {
            var clone = (RawFlrData)MemberwiseClone();
            clone.ChannelTemp = ChannelTemp.ToArray();
            clone.RawIntensities = RawIntensities.Select(x => x.ToArray()).ToArray();
            clone.Intensities = Intensities.Select(x => x.ToArray()).ToArray();
            clone.IsCalibrated = IsCalibrated.ToArray();
            return clone;
        }
    }
}
