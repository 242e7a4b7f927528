/*
 * Exercises melt-peak finding, HRM genotype calling and SNP melt calls on synthetic experiments.
 * MeltExperiment builds the plate, melt readings and settings, and Analyse runs the analysis
 * chosen by an AnalysisReason. Each test reads the results the run leaves on the experiment.
 * Several tests then change a setting as a user would and rerun with a narrower reason. They check
 * that only the dependent values change and that the earlier result objects are kept. The settings
 * are prepared last in MeltExperiment, after the tasks and readings exist, because the Prepare
 * helpers are handed the finished experiment.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// Melt-curve analysis (J6), HRM (J7) and SNP melt (J8), through the calls the instrument
    /// application makes.
    /// </summary>
    public class MeltAnalysisTests
    {
        /// <summary>
        /// 65 to 95 degrees in 0.2 degree steps.
        /// </summary>
        private static readonly double[] Temps = Enumerable.Range(0, 151).Select(i => 65 + 0.2 * i).ToArray();

        /// <summary>
        /// An experiment of the given type with one detector on the given dyes, a well per task
        /// type (plus an empty well), melt readings signal(channel, well, temperature) with light
        /// noise, and the melt, HRM and SNP settings prepared.
        /// </summary>
        private static Experiment MeltExperiment(ExperimentType type, Dye[] dyes, AssayTaskType[] tasks,
            Func<int, int, double, double> signal)
        {
            // One well per task, plus one more well that gets no task and serves as the empty
            // well.
            var exper = new Experiment(tasks.Length + 1);
            exper.Experiment_Property.ExperimentType = type;
            var detector = TestExperiments.AddDetector(exper, "D", dyes);
            for (int well = 0; well < tasks.Length; well++)
            {
                TestExperiments.AddTask(exper, well, detector, tasks[well]);
            }
            // The extra well, at index tasks.Length, reads a flat 300. The first Noise argument
            // mixes the temperature in tenths with the well and channel, so each reading gets its
            // own value. For example, t = 65.2, well 1, channel 0 gives 652 * 31 + 7 = 20219.
            // Math.Round is needed because 65 + 0.2 * i is not exact in floating point.
            TestExperiments.AddMelt(exper, Temps, (ch, well, t) => (well < tasks.Length ? signal(ch, well, t) : 300)
                + TestExperiments.Noise((int)Math.Round(t * 10) * 31 + well * 7 + ch, 5));
            var setting = exper.Analysis.Setting;
            // Melt, HRM and SNP settings are each rebuilt from the plate, giving one entry per
            // assay or detector for the tests to adjust.
            AnalysisSettingHelper.PrepareMeltDetectorSettings(setting.MeltSetting.AssaySettings, exper);
            AnalysisSettingHelper.PrepareHrmDetectorSettings(setting.HRMSetting.HRMAssaySettings, exper);
            AnalysisSettingHelper.PrepareSnpDetectorSettings(setting.SnpSetting.DetectorSettings, exper);
            return exper;
        }

        private static void Analyse(Experiment exper, AnalysisReason reason = AnalysisReason.None)
        {
            // AnalysisReason.None runs the whole analysis. The other reasons used below rerun only
            // the part that depends on the changed setting.
            AlgorithmManager.Analysis.GetAlgorithm(reason).Execute(exper);
        }

        /// <summary>
        /// Cases: Used off (MinTm ignored), Used on with MinTm 0, and Used on with MinTm 0.5. Only
        /// the last should give a manual threshold.
        /// </summary>
        [Theory]
        [InlineData(false, 1.0)]
        [InlineData(true, 0.0)]
        [InlineData(true, 0.5)]
        public void MeltAnalysisFindsPeaksAndCountsThoseAboveThePeakThreshold(bool gaussianPeaks, double minTm)
        {
            // Expected melting temperatures per well; well 1 has two peaks, at 75 and 83.
            double[][] tms = { new[] { 80.0 }, new[] { 75.0, 83.0 }, new[] { 86.0 } };
            var exper = MeltExperiment(ExperimentType.Quantification, new[] { new Dye("FAM", 1) },
                new[] { AssayTaskType.Unknown, AssayTaskType.Unknown, AssayTaskType.Unknown },
                (ch, well, t) => TestExperiments.Melt(t, tms[well]));
            var assaySetting = exper.Analysis.Setting.MeltSetting.AssaySettings.Single();
            assaySetting.Used = gaussianPeaks;
            assaySetting.MinTm = minTm;

            Analyse(exper);

            var result = exper.Analysis.Result.MeltResult.AssayResults.Single();
            Assert.Equal(3, result.WcResults.Count);
            // The threshold is MinTm when Used is on and MinTm > 0. Otherwise it is 20% of the
            // largest first-peak derivative over the wells. For example, a largest derivative of
            // 2.5 gives 0.5.
            double expectedThreshold = gaussianPeaks && minTm > 0 ? minTm : 0.2 * result.WcResults.Max(x => x.Peaks[0].Derivative);
            Assert.Equal(expectedThreshold, result.PeakThreshold, 9);
            foreach (var wc in result.WcResults)
            {
                var expected = tms[wc.WellIndex];
                // One derivative per temperature point, so 151 values.
                Assert.Equal(Temps.Length, wc.Derivatives.Length);
                Assert.Equal(expected.Length, wc.ValidPeakCount);
                // Only the first ValidPeakCount peaks count. They are sorted by temperature so
                // they pair with the ascending expected Tms, each within half a degree.
                var found = wc.Peaks.Take(wc.ValidPeakCount).Select(x => x.Temp).OrderBy(x => x).ToArray();
                Assert.All(expected.Zip(found), pair => Assert.InRange(pair.Second, pair.First - 0.5, pair.First + 0.5));
            }

            // The user raises the threshold above every peak: only the count is redone.
            var peaks = result.WcResults.Select(x => x.Peaks).ToArray();
            // A threshold of 5 lies above every peak derivative, so no peak should stay valid.
            result.PeakThreshold = 5;
            // MeltThresholdChanged must keep the same result object and peak lists and only
            // recount valid peaks.
            Analyse(exper, AnalysisReason.MeltThresholdChanged);
            Assert.Same(result, exper.Analysis.Result.MeltResult.AssayResults.Single());
            Assert.Equal(peaks, result.WcResults.Select(x => x.Peaks));
            Assert.All(result.WcResults, wc => Assert.Equal(0, wc.ValidPeakCount));
        }

        [Fact]
        public void MeltAnalysisReadsTheCalibratedReadings()
        {
            // Well 1 gets half the light of well 0; the dye proportions say so.
            var exper = MeltExperiment(ExperimentType.Quantification, new[] { new Dye("FAM", 1) },
                new[] { AssayTaskType.Unknown, AssayTaskType.Unknown },
                (ch, well, t) => (well == 0 ? 1 : 0.5) * TestExperiments.Melt(t, 80));
            // Per-well proportions for the two wells and the empty one. Well 1's 0.5 matches its
            // halved signal, so once calibrated both wells should read alike.
            exper.Calibration.FlrProportionEnabled = true;
            exper.Calibration.FlrProportion.Proportions = new[] { 1, 0.5, 1 };

            Analyse(exper);

            var wells = exper.Analysis.Result.MeltResult.AssayResults.Single().WcResults;
            // The calibrated intensities of the two wells must agree within 20 at every
            // temperature.
            Assert.All(wells[0].Intensities.Zip(wells[1].Intensities), pair => Assert.Equal(pair.First, pair.Second, 20.0));
        }

        [Fact]
        public void HrmCallsGenotypesFromTheTemplateWellsAndRedoesOnlyTheDifferenceWhenRegionsMove()
        {
            // Wild type melts at 80, the mutant at 81, the heterozygote through its heteroduplex
            // (78.5) and both homoduplexes; wells 3 to 5 are unknowns of the same three kinds,
            // each well with its own signal height.
            var tasks = new[]
            {
                AssayTaskType.HOMO_WT, AssayTaskType.HOMO_MUT, AssayTaskType.HETE,
                AssayTaskType.Unknown, AssayTaskType.Unknown, AssayTaskType.Unknown
            };
            // Unknown wells 3 to 5 reuse these Tms through well % 3.
            double[][] tms = { new[] { 80.0 }, new[] { 81.0 }, new[] { 78.5, 80.0, 81.0 } };
            // Signal height grows by 15% per well, so well 5 is 1.75 times well 0. Genotype calls
            // must not depend on height.
            var exper = MeltExperiment(ExperimentType.HRM, new[] { new Dye("FAM", 1) }, tasks,
                (ch, well, t) => TestExperiments.Melt(t, tms[well % 3]) * (1 + 0.15 * well));

            Analyse(exper);

            var hrm = exper.Analysis.Result.HRMResult.AssayResults.Single().HRMWcResults;
            var expected = new[] { SnpGenotype.HOMO_WT, SnpGenotype.HOMO_MUT, SnpGenotype.HETE };
            Assert.Equal(6, hrm.Count);
            // Each unknown must get the genotype of the template with the same index mod 3.
            Assert.All(hrm, wc => Assert.Equal(expected[wc.WellIndex % 3], wc.Genotype));
            Assert.All(hrm, wc => Assert.Equal(wc.TempData.Length, wc.AlignedData.Length));
            // Before any reference is chosen, well 0's difference curve is all zero, so well 0 is
            // the reference. The mutant well differs by more than 10 somewhere.
            Assert.All(hrm[0].DifferenceData, d => Assert.Equal(0, d));
            Assert.Contains(hrm[1].DifferenceData, d => Math.Abs(d) > 10);

            // The user moves the regions and picks the mutant as reference.
            var region = exper.Analysis.Setting.HRMSetting.HRMAssaySettings.Single();
            // New pre- and post-melt regions, with the mutant well 1 as the new reference.
            region.PreMeltStart = 74;
            region.PreMeltStop = 75;
            region.PostMeltStart = 86;
            region.PostMeltStop = 87;
            exper.Analysis.Setting.HRMSetting.ReferenceWellIndex = 1;
            var aligned = hrm.Select(x => x.AlignedData).ToArray();

            // After PrePostMeltRegionChanged, the regions must stay as set and the aligned curves
            // unchanged. Only the difference curves follow the new reference, so well 1 now reads
            // zero and well 0 differs.
            Analyse(exper, AnalysisReason.PrePostMeltRegionChanged);

            Assert.Equal(74, region.PreMeltStart);
            Assert.Equal(87, region.PostMeltStop);
            Assert.Equal(aligned, hrm.Select(x => x.AlignedData));
            Assert.All(hrm, wc => Assert.Equal(expected[wc.WellIndex % 3], wc.Genotype));
            Assert.All(hrm[1].DifferenceData, d => Assert.Equal(0, d));
            Assert.Contains(hrm[0].DifferenceData, d => Math.Abs(d) > 10);
        }

        /// <summary>
        /// Well 0 holds only detector E, with no melt peak; the templates of detector D follow it.
        /// </summary>
        [Fact]
        public void HrmTemplatesFollowAWellWithoutTheAssayAndPeaklessRegionsFitTheData()
        {
            var tasks = new[] { AssayTaskType.Unknown, AssayTaskType.HOMO_WT, AssayTaskType.HOMO_MUT, AssayTaskType.HETE };
            // Well 0 has no melt peak; its reading is a flat 300.
            double[][] tms = { new double[0], new[] { 80.0 }, new[] { 81.0 }, new[] { 78.5, 80.0, 81.0 } };
            var exper = MeltExperiment(ExperimentType.HRM, new[] { new Dye("FAM", 1) }, tasks,
                (ch, well, t) => well == 0 ? 300 : TestExperiments.Melt(t, tms[well]));
            // Well 0's task on detector D is swapped for detector E on the same dye, so D's
            // template wells become 1 to 3.
            exper.Plate.Wells[0].Tasks.Clear();
            TestExperiments.AddTask(exper, 0, TestExperiments.AddDetector(exper, "E", exper.Dye_Collection[0]), AssayTaskType.Unknown);
            var setting = exper.Analysis.Setting;
            // Melt and HRM settings are prepared again because the plate changed after
            // MeltExperiment had prepared them.
            AnalysisSettingHelper.PrepareMeltDetectorSettings(setting.MeltSetting.AssaySettings, exper);
            AnalysisSettingHelper.PrepareHrmDetectorSettings(setting.HRMSetting.HRMAssaySettings, exper);

            Analyse(exper);

            var hrm = exper.Analysis.Result.HRMResult.AssayResults.Single(x => x.DetectorName == "D").HRMWcResults;
            // D's results cover only its three wells, and the genotypes are still right with no D
            // task in well 0.
            Assert.Equal(new[] { SnpGenotype.HOMO_WT, SnpGenotype.HOMO_MUT, SnpGenotype.HETE }, hrm.Select(x => x.Genotype));
            var region = setting.HRMSetting.HRMAssaySettings.Single(x => x.DetectorName == "E");
            // E has no peak to place regions around, so its region spans the whole data range,
            // from the first temperature (65) to the last (95).
            Assert.Equal((65.0, 95.0), (region.PreMeltStart, region.PostMeltStop));
        }

        [Fact]
        public void SnpMeltAnalysisListsTheDetectorWellsAndKeepsManualCalls()
        {
            // Two dyes on one detector: channel 0 melts at 78 and channel 1 at 84.
            var exper = MeltExperiment(ExperimentType.SnpScanning, new[] { new Dye("FAM", 1), new Dye("HEX", 2) },
                new[] { AssayTaskType.Unknown, AssayTaskType.Unknown, AssayTaskType.Unknown },
                (ch, well, t) => TestExperiments.Melt(t, ch == 0 ? 78 : 84));
            // A manual call on well 1 is stored before the analysis; IsKeepManualCalls asks for it
            // to survive the run.
            exper.Analysis.Setting.SnpSetting.DetectorSettings.Single().IsKeepManualCalls = true;
            exper.Analysis.Result.SnpResult.WdResults.Add(new SnpWdResult("D", 1) { Genotype = SnpGenotype.HomozygoteXCall, IsManual = true });

            Analyse(exper);

            // One melt assay result per dye of detector D.
            Assert.Equal(2, exper.Analysis.Result.MeltResult.AssayResults.Count);
            var calls = exper.Analysis.Result.SnpResult.WdResults;
            // One call per well with a D task, in well order. Well 1 keeps its manual call, and
            // well 0 has no call and comes back Unknown.
            Assert.Equal(new short[] { 0, 1, 2 }, calls.Select(x => x.WellIndex));
            Assert.True(calls[1].IsManual);
            Assert.Equal(SnpGenotype.HomozygoteXCall, calls[1].Genotype);
            Assert.Equal(SnpGenotype.Unknown, calls[0].Genotype);
        }
    }
}
