/*
 * Checks relative quantification of a target gene (GOI) against a reference gene (HKG) on a
 * ten-well duplex plate with known Ct. The full analysis runs with both ΔΔCt and standard-curve
 * algorithms. The results are compared with values worked from the per-well Ct results. The same
 * wells and Ct results then go to a gene study through RelativeAnalysisAlgorithm, which must give
 * identical results. A second test covers a reference sample with no data and a confidence level
 * the analysis rejects.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Algorithms.Relative;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// J9: relative quantification of a target gene against a reference gene, for an experiment
    /// and for a gene study.
    /// </summary>
    public class RelativeQuantificationTests
    {
        /// <summary>
        /// Duplex wells (target gene on FAM, reference gene on HEX): three of the reference sample
        /// "Ctrl", three of "Treated" whose target comes up two cycles earlier, and four standards.
        /// </summary>
        private static Experiment BuildExperiment()
        {
            var exper = new Experiment(10);
            exper.Experiment_Property.ExperimentType = ExperimentType.QuantiPlex;
            var goi = TestExperiments.AddDetector(exper, "GOI", new Dye("FAM", 1));
            var hkg = TestExperiments.AddDetector(exper, "HKG", new Dye("HEX", 2));
            // ct[channel, well]: row 0 is GOI on FAM, row 1 is HKG on HEX.
            var ct = new double[2, 10];
            for (int w = 0; w < 6; w++)
            {
                string sample = w < 3 ? "Ctrl" : "Treated";
                TestExperiments.AddTask(exper, w, goi, AssayTaskType.Unknown, 0, sample);
                TestExperiments.AddTask(exper, w, hkg, AssayTaskType.Unknown, 0, sample);
                // w % 3 - 1 runs -1, 0, 1, so Ctrl GOI Ct is 25.85, 26, 26.15 and Treated GOI Ct
                // is 23.85, 24, 24.15. HKG spreads around 20 the other way. ΔΔCt = (24 - 20) - (26
                // - 20) = -2, so 2^2 = 4.
                ct[0, w] = (w < 3 ? 26 : 24) + 0.15 * (w % 3 - 1);
                ct[1, w] = 20 + 0.1 * (1 - w % 3);
            }
            for (int level = 0; level < 4; level++)
            {
                // Ct = 36 - 3.32 log10(concentration): 100% efficiency.
                TestExperiments.AddTask(exper, 6 + level, goi, AssayTaskType.Standard, Math.Pow(10, 2 + level));
                TestExperiments.AddTask(exper, 6 + level, hkg, AssayTaskType.Standard, Math.Pow(10, 2 + level));
                // Concentrations 10^2 to 10^5 give Ct 29.36, 26.04, 22.72 and 19.4 for both genes,
                // so both standard curves are the same.
                ct[0, 6 + level] = ct[1, 6 + level] = 36 - 3.32 * (2 + level);
            }
            // 40 cycles; each well and channel reaches the threshold near its Ct, with noise of
            // amplitude 1.
            TestExperiments.AddCycling(exper, 40, (ch, w, cycle) =>
                TestExperiments.Amplification(cycle, ct[ch, w]) + TestExperiments.Noise(cycle * 31 + w * 7 + ch, 1));
            // Ct settings are prepared after all tasks are placed, so every assay gets one.
            AnalysisSettingHelper.PrepareCtAssaySettings(exper.Analysis.Setting.CtSetting.AssaySettings, exper);
            var rq = exper.Analysis.Setting.RqSetting;
            // HKG normalises the target, and Ctrl is the sample whose relative quantity is 1.
            rq.EndogenousControls.Add("HKG");
            rq.ReferenceSampleId = "Ctrl";
            return exper;
        }

        /// <summary>
        /// Cases: ΔΔCt with one-SD error bars at 95%, and standard curve with SD bars off at 99%.
        /// </summary>
        [Theory]
        [InlineData(RqAnalysisAlgorithm.DeltaDeltaCt, 1, 95)]
        [InlineData(RqAnalysisAlgorithm.StandardCurve, 0, 99)]
        public void RelativeQuantityOfTreatedSampleIsFourAndStudyAgrees(RqAnalysisAlgorithm algorithm, int sds, double level)
        {
            var exper = BuildExperiment();
            var setting = exper.Analysis.Setting.RqSetting;
            setting.Algorithm = algorithm;
            setting.StandardDeviations = sds;
            setting.ConfidenceLevel = level;

            AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.None).Execute(exper);

            var results = exper.Analysis.Result.RqResult.SdResults;
            Assert.Equal(2, results.Count);
            var reference = results.Single(x => x.SampleId == "Ctrl");
            var treated = results.Single(x => x.SampleId == "Treated");
            Assert.True(reference.IsStandardComparison);
            Assert.Equal("GOI", treated.DetectorName);
            Assert.Equal(1, reference.Avg, 6);
            // The range 3.4 to 4.6 around the designed 4 allows for the noise in the Ct values.
            Assert.InRange(treated.Avg, 3.4, 4.6);
            Assert.True(treated.Min < treated.Avg && treated.Avg < treated.Max);
            // The reference sample's own error bars must straddle 1.
            Assert.True(reference.Min < 1 && reference.Max > 1);
            // Mean over a sample's three wells of a channel's Ct or concentration.
            var wc = exper.Analysis.Result.WcResults;
            // mean(first, ch, value) averages a value over wells first to first + 2 of one
            // channel. Ctrl is at 0 and Treated at 3.
            Func<int, int, Func<CtWcResult, double>, double> mean = (first, ch, value) =>
                Enumerable.Range(first, 3).Average(w => value(wc.Single(x => x.WellIndex == w && x.ChannelIndex == ch)));
            if (algorithm == RqAnalysisAlgorithm.DeltaDeltaCt)
            {
                // ΔCt is target minus reference gene Ct for one sample's wells.
                Func<int, double> deltaCt = first => mean(first, 0, x => x.Ct) - mean(first, 1, x => x.Ct);
                Assert.Equal(deltaCt(3), treated.DeltaCtMean, 9);
                Assert.Equal(deltaCt(3) - deltaCt(0), treated.DeltaDeltaCt, 9);
                Assert.Equal(Math.Pow(2, -treated.DeltaDeltaCt), treated.Avg, 9);
                // Error bars of one standard deviation.
                Assert.Equal(Math.Pow(2, -(treated.DeltaDeltaCt - treated.DeltaCtSD)), treated.Max, 9);
            }
            else
            {
                // The ratio of the normalised quantities (target over reference gene concentration).
                Func<int, double> nq = first => mean(first, 0, x => x.Concentration) / mean(first, 1, x => x.Concentration);
                Assert.Equal(nq(3), treated.NormalizedQuantityMean, 9);
                // Treated's normalised quantity is divided by Ctrl's, which makes Ctrl 1.
                Assert.Equal(nq(3) / nq(0), treated.Avg, 9);
            }

            // The same wells and Ct results in a gene study give the same results.
            var study = new GeneStudyInfo { RqSetting = setting };
            study.MergedExperiment.Wells.AddRange(exper.Plate.Wells);
            study.MergedExperiment.WcResults.AddRange(exper.Analysis.Result.WcResults);
            new RelativeAnalysisAlgorithm().Execute(new RqAnalysisContext(study));

            // Samples must match in order and in every compared value.
            Assert.Equal(
                results.Select(x => (x.SampleId, x.Avg, x.Min, x.Max, x.DeltaCtMean, x.NormalizedQuantityMean)),
                study.RqResult.SdResults.Select(x => (x.SampleId, x.Avg, x.Min, x.Max, x.DeltaCtMean, x.NormalizedQuantityMean)));
        }

        /// <summary>
        /// Without Ct results the reference sample is dropped: no results. A confidence level
        /// outside the list throws.
        /// </summary>
        [Fact]
        public void ReferenceSampleWithoutDataGivesNoResultsAndAConfidenceLevelNotInTheListThrows()
        {
            // One well holding both genes for Ctrl, with no readings and no Ct results.
            var plate = new Experiment(1);
            TestExperiments.AddTask(plate, 0, TestExperiments.AddDetector(plate, "GOI", new Dye("FAM", 1)), AssayTaskType.Unknown, 0, "Ctrl");
            TestExperiments.AddTask(plate, 0, TestExperiments.AddDetector(plate, "HKG", new Dye("HEX", 2)), AssayTaskType.Unknown, 0, "Ctrl");
            var study = new GeneStudyInfo();
            study.MergedExperiment.Wells.AddRange(plate.Plate.Wells);
            study.RqSetting.EndogenousControls.Add("HKG");
            study.RqSetting.ReferenceSampleId = "Ctrl";
            study.RqSetting.ConfidenceLevel = 95;
            new RelativeAnalysisAlgorithm().Execute(new RqAnalysisContext(study));
            // With no Ct results for the reference sample it is dropped, and nothing is reported.
            Assert.Empty(study.RqResult.SdResults);

            // 95 passes above and 99 in the other test, but 98 must throw with "ConfidenceLevel"
            // in the message.
            study.RqSetting.ConfidenceLevel = 98;

            var error = Assert.ThrowsAny<Exception>(() => new RelativeAnalysisAlgorithm().Execute(new RqAnalysisContext(study)));
            Assert.Contains("ConfidenceLevel", error.Message);
        }
    }
}
