using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// J8: SNP genotyping of a detector with an X allele assay (FAM) and a Y allele assay (HEX).
    /// </summary>
    public class SnpGenotypingTests
    {
        /// <summary>
        /// Calls of wells 0-1 (X allele only), 2-3 (Y only), 4-5 (both) and 6-7 (neither).
        /// </summary>
        private static readonly SnpGenotype[] Expected =
        {
            SnpGenotype.HomozygoteXCall, SnpGenotype.HomozygoteXCall,
            SnpGenotype.HomozygoteYCall, SnpGenotype.HomozygoteYCall,
            SnpGenotype.Heterozygote, SnpGenotype.Heterozygote,
            SnpGenotype.NoDetected, SnpGenotype.NoDetected
        };

        /// <summary>
        /// Builds the plate, prepares the settings and runs the full analysis.
        /// </summary>
        private static Experiment Analyse(SnpAnalysisDataKind dataKind, bool keepManualCalls)
        {
            var exper = new Experiment(8);
            exper.Experiment_Property.ExperimentType = ExperimentType.SnpScanning;
            var snp = TestExperiments.AddDetector(exper, "SNP1", new Dye("FAM", 1), new Dye("HEX", 2));
            for (int w = 0; w < 8; w++)
            {
                TestExperiments.AddTask(exper, w, snp, AssayTaskType.Unknown, 0, "S" + w);
            }
            TestExperiments.AddCycling(exper, 40, (ch, w, cycle) =>
            {
                int alleles = w / 2;
                bool amplified = alleles == 2 || alleles == ch;
                double ct = amplified ? 22 + 0.4 * (w % 2) : 0;
                return TestExperiments.Amplification(cycle, ct, 1000, alleles == 2 ? 4000 : 8000)
                    + TestExperiments.Noise(cycle * 17 + w * 5 + ch, 3);
            });
            AnalysisSettingHelper.PrepareCtAssaySettings(exper.Analysis.Setting.CtSetting.AssaySettings, exper);
            AnalysisSettingHelper.PrepareSnpDetectorSettings(exper.Analysis.Setting.SnpSetting.DetectorSettings, exper);
            var setting = exper.Analysis.Setting.SnpSetting.FindSetting("SNP1");
            setting.DataKind = dataKind;
            setting.IsKeepManualCalls = keepManualCalls;

            AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.None).Execute(exper);
            return exper;
        }

        private static SnpGenotype[] Calls(Experiment exper)
        {
            return exper.Analysis.Result.SnpResult.WdResults.OrderBy(x => x.WellIndex).Select(x => x.Genotype).ToArray();
        }

        [Theory]
        [InlineData(SnpAnalysisDataKind.Fluorescence)]
        [InlineData(SnpAnalysisDataKind.Ct)]
        public void WellsAreCalledByTheirAlleles(SnpAnalysisDataKind dataKind)
        {
            var exper = Analyse(dataKind, false);

            Assert.Equal(Expected, Calls(exper));
            Assert.All(exper.Analysis.Result.SnpResult.WdResults, x => Assert.Equal("SNP1", x.DetectorName));
        }

        /// <summary>
        /// The X threshold line moved onto well 0's X Ct (it has no Y Ct): the well counts as past
        /// the line, so it gets no call.
        /// </summary>
        [Fact]
        public void CtOnTheThresholdLineCountsAsPastIt()
        {
            var exper = Analyse(SnpAnalysisDataKind.Ct, false);
            var well = exper.Analysis.Result.SnpResult.WdResults.Single(x => x.WellIndex == 0);
            exper.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold = Math.Round(well.Data[0]);

            AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.SnpSettingChanged).Execute(exper);

            Assert.Equal(SnpGenotype.NoDetected, Calls(exper)[0]);
        }

        /// <summary>
        /// Well 0 is called Heterozygote by hand, the cycle moved before the rise, and the SNP
        /// analysis rerun: a cycle change calls at that cycle (too early: no call), a setting change
        /// at the last cycle again.
        /// </summary>
        [Theory]
        [InlineData(AnalysisReason.SnpCycleChanged, true)]
        [InlineData(AnalysisReason.SnpSettingChanged, false)]
        public void ManualCallSurvivesRerunOnlyWhenKept(AnalysisReason reason, bool keep)
        {
            var exper = Analyse(SnpAnalysisDataKind.Fluorescence, keep);
            var manual = exper.Analysis.Result.SnpResult.WdResults.Single(x => x.WellIndex == 0);
            manual.Genotype = SnpGenotype.Heterozygote;
            manual.IsManual = true;
            exper.Analysis.Setting.SnpSetting.FindSetting("SNP1").CycleIndex = 3;

            AlgorithmManager.Analysis.GetAlgorithm(reason).Execute(exper);

            var expected = reason == AnalysisReason.SnpCycleChanged
                ? Enumerable.Repeat(SnpGenotype.Unknown, 8).ToArray()
                : Expected.ToArray();
            expected[0] = keep ? SnpGenotype.Heterozygote : SnpGenotype.HomozygoteXCall;
            Assert.Equal(expected, Calls(exper));
            Assert.Equal(keep, exper.Analysis.Result.SnpResult.WdResults.Single(x => x.WellIndex == 0).IsManual);
        }
    }
}
