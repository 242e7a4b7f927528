using System;
using System.Linq;
using PellaRa.LineGene.Models;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// Builds experiments the way the instrument application does: dyes, detectors with their
    /// assays, well tasks, a run program and the raw readings.
    /// </summary>
    internal static class TestExperiments
    {
        /// <summary>
        /// Adds a detector with one assay per dye; the dyes join the experiment's dyes.
        /// </summary>
        public static Detector AddDetector(Experiment exper, string name, params Dye[] dyes)
        {
            var detector = new Detector(name);
            foreach (var dye in dyes)
            {
                if (!exper.Dye_Collection.Contains(dye))
                {
                    exper.Dye_Collection.Add(dye);
                }
                new Assay(detector, name + "-" + dye.Name, dye);
            }
            exper.Detector_Collection.Add(detector);
            return detector;
        }

        /// <summary>
        /// Places a detector in a well, every assay with the same task.
        /// </summary>
        public static void AddTask(Experiment exper, int wellIndex, Detector detector, AssayTaskType taskType,
            double knownConcentration = 0, string sampleId = null)
        {
            var well = exper.Plate.Wells[wellIndex];
            var task = new DetectorTask(detector);
            foreach (var assay in detector.Assays)
            {
                task.AssayTasks.Add(new AssayTask(assay, taskType) { KnownConcentration = knownConcentration });
            }
            well.Tasks.Add(task);
            well.SampleId = sampleId;
        }

        /// <summary>
        /// Adds a cycling stage of the given cycles with its readings, signal(channel, well,
        /// cycle) for cycles 1..n, and uses it for Ct analysis.
        /// </summary>
        public static void AddCycling(Experiment exper, int cycles, Func<int, int, int, double> signal)
        {
            var stage = new RunStage { StageType = RunStageType.Normal, CycleCount = cycles };
            stage.Steps.Add(new RunStep { TargetTemp = 95, HoldingSeconds = 10 });
            stage.Steps.Add(new RunStep { TargetTemp = 60, HoldingSeconds = 30, IsScan = true });
            exper.Run_Program.Stages.Add(stage);
            short stageIndex = (short)(exper.Run_Program.Stages.Count - 1);
            int channels = exper.Dye_Collection.Max(x => x.Channel);
            for (int cycle = 1; cycle <= cycles; cycle++)
            {
                var intensities = Enumerable.Range(0, channels)
                    .Select(ch => Enumerable.Range(0, exper.GetWellCount()).Select(w => signal(ch, w, cycle)).ToArray())
                    .ToArray();
                exper.RawData.Add(new RawFlrData(stageIndex, cycle - 1, 60, intensities));
            }
            exper.RuntimeInfo.CycleCount = cycles;
            exper.Analysis.Setting.CtSetting.UsedStages = new int[] { stageIndex };
        }

        /// <summary>
        /// Adds a melt stage read at the given temperatures, signal(channel, well, temperature),
        /// and uses it for melt analysis.
        /// </summary>
        public static void AddMelt(Experiment exper, double[] temps, Func<int, int, double, double> signal)
        {
            var stage = new RunStage { StageType = RunStageType.Melting, CycleCount = 1, StepTempStat = true, StepHoldingSeconds = 5 };
            stage.Steps.Add(new RunStep { TargetTemp = temps.Last(), IsDissociation = true, IsScan = true, StepTemp = temps[1] - temps[0] });
            exper.Run_Program.Stages.Add(stage);
            short stageIndex = (short)(exper.Run_Program.Stages.Count - 1);
            int channels = exper.Dye_Collection.Max(x => x.Channel);
            for (int i = 0; i < temps.Length; i++)
            {
                var intensities = Enumerable.Range(0, channels)
                    .Select(ch => Enumerable.Range(0, exper.GetWellCount()).Select(w => signal(ch, w, temps[i])).ToArray())
                    .ToArray();
                exper.RawData.Add(new RawFlrData(stageIndex, i, temps[i], intensities));
            }
            exper.Analysis.Setting.MeltSetting.UsedStageIndex = stageIndex;
        }

        /// <summary>
        /// An amplification curve: baseline plus a logistic rise of the given height whose
        /// midpoint is ct + 4 cycles (it crosses a low threshold near ct); ct 0 means none.
        /// </summary>
        public static double Amplification(int cycle, double ct, double baseline = 1000, double height = 8000)
        {
            double rise = ct > 0 ? height / (1 + Math.Exp(-(cycle - ct - 4) / 1.4)) : 0;
            return baseline + 2 * cycle + rise;
        }

        /// <summary>
        /// Repeatable noise in [-amplitude, amplitude]: a hash of the seed, so that neighbouring
        /// seeds give unrelated values.
        /// </summary>
        public static double Noise(int seed, double amplitude)
        {
            double hash = Math.Sin(seed * 12.9898 + 78.233) * 43758.5453;
            return amplitude * (2 * (hash - Math.Floor(hash)) - 1);
        }

        /// <summary>
        /// A melt curve falling through transitions at the given Tm values (degrees), each a
        /// logistic step of the given share of the signal.
        /// </summary>
        public static double Melt(double temp, params double[] tms)
        {
            double value = 500;
            foreach (var tm in tms)
            {
                value += 6000.0 / tms.Length / (1 + Math.Exp((temp - tm) / 0.6));
            }
            return value - 20 * (temp - 60);
        }
    }
}
