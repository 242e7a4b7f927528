/*
 * Builds a one-detector, one-dye experiment from a CSV of intensities (rows are cycles, columns
 * are wells), runs the named Ct algorithm and prints each well's Ct and concentration along with
 * the standard curve. The plate, run program and raw data must be complete before the Ct settings
 * are prepared, and the settings must be prepared before the algorithm executes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Algorithms.Core;
using PellaRa.LineGene.Models;

namespace CtDemo
{
    /// <summary>
    /// Analyses the amplification curves of a CSV file (a header line, then one row per cycle and
    /// one column per well) the way the instrument application does, and prints the results.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Without both a path and an algorithm name, or when the file does not exist, an empty
            // 0 by 0 array is used instead, so cycles is 0 and validation fails without reading
            // anything.
            var data = args.Length >= 2 && File.Exists(args[0]) ? CSV_RW.CsvToMultiArrays(args[0]) : new double[0, 0];
            int cycles = data.GetLength(0), wells = data.GetLength(1);
            var concentrations = new double[args.Length > 2 ? args.Length - 2 : 0];
            // The && order matters. cycles > 0 only when at least two arguments exist, so args[1]
            // is never read past the end. TryParse writes each value straight into
            // concentrations[i], and All stops at the first value that does not parse. For
            // example, 'curves.csv Default 1e6 1e5 0' fits a three-well file.
            bool valid = cycles > 0 && concentrations.Length == wells
                && AlgorithmManager.Analysis.GetCtAlgorithmInfos().Any(x => x.Name == args[1])
                && args.Skip(2).Select((x, i) => double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out concentrations[i])).All(x => x);
            if (!valid)
            {
                Console.WriteLine("Usage: CtDemo <curves.csv> <Default|Linreg|MaxSecondDerivative> <known concentration of each well, 0 for an unknown>...");
                return 1;
            }

            // One detector with one FAM assay; wells with a concentration are standards.
            var exper = new Experiment(wells);
            var fam = new Dye("FAM", 1);
            exper.Dye_Collection.Add(fam);
            var detector = new Detector("Target");
            var assay = new Assay(detector, "Target", fam);
            exper.Detector_Collection.Add(detector);
            for (int well = 0; well < wells; well++)
            {
                var task = new DetectorTask(detector);
                // Any concentration above 0 makes the well a standard; 0 or a negative value makes
                // it an unknown, though the value is still stored.
                task.AssayTasks.Add(new AssayTask(assay, concentrations[well] > 0 ? AssayTaskType.Standard : AssayTaskType.Unknown)
                {
                    KnownConcentration = concentrations[well]
                });
                exper.Plate.Wells[well].Tasks.Add(task);
            }

            // A normal cycling stage read at 60 degrees, and its raw data.
            var stage = new RunStage { StageType = RunStageType.Normal, CycleCount = cycles };
            stage.Steps.Add(new RunStep { TargetTemp = 95, HoldingSeconds = 15 });
            stage.Steps.Add(new RunStep { TargetTemp = 60, HoldingSeconds = 30, IsScan = true });
            exper.Run_Program.Stages.Add(stage);
            for (int cycle = 0; cycle < cycles; cycle++)
            {
                var intensities = Enumerable.Range(0, wells).Select(well => data[cycle, well]).ToArray();
                // Each cycle gets one record whose array holds a single row: every well's
                // intensity for that cycle, in column order.
                exper.RawData.Add(new RawFlrData(0, cycle, 60, new[] { intensities }));
            }

            var ctSetting = exper.Analysis.Setting.CtSetting;
            ctSetting.UsedStages = new[] { 0 };
            ctSetting.AlgorithmName = args[1];
            AnalysisSettingHelper.PrepareCtAssaySettings(ctSetting.AssaySettings, exper);
            AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.None).Execute(exper);

            Console.WriteLine("Algorithm version: {0}", AlgorithmManager.GetAlgVersion());
            // The threshold is read after execution, from the assay setting the analysis writes
            // back into.
            Console.WriteLine("Threshold: {0:0.##}", ctSetting.AssaySettings[0].Threshold);
            foreach (var result in exper.Analysis.Result.WcResults)
            {
                Console.WriteLine("Well {0}: Ct {1:0.00}, concentration {2:0.###E+00}", result.WellIndex + 1, result.Ct, result.Concentration);
            }
            var curve = exper.Analysis.Result.StandardResults[0];
            Console.WriteLine("Standard curve: slope {0:0.000}, intercept {1:0.000}, correlation {2:0.0000}", curve.Slop, curve.Intercept, curve.Correlation);
            return 0;
        }
    }
}
