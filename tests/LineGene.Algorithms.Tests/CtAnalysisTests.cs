/*
 * Runs the Ct analysis on synthetic plates whose curves amplify at known cycles plus seeded noise,
 * then checks the results against those known values. Plate builds the experiment and
 * DilutionSeries the well layout. Analyse prepares settings, lets a test edit them and executes,
 * so each test only builds input and asserts. Crossing recomputes a Ct from a stored curve, tying
 * reported Cts to the written-back threshold.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Algorithms.QC;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// Ct analysis (J1), standard curve and concentrations (J2), imported standard curves (J3),
    /// fluorescence calibration (J4) and QC rules (J10), on synthetic curves with noise.
    /// </summary>
    public class CtAnalysisTests
    {
        /// <summary>
        /// Ten-fold steps from 1e6 to 1e2; through TrueCt they give Cts of about 16.07, 19.39,
        /// 22.71, 26.03 and 29.36.
        /// </summary>
        private static readonly double[] Levels = { 1e6, 1e5, 1e4, 1e3, 1e2 };

        /// <summary>
        /// Uniform noise of this amplitude has an SD of 5.
        /// </summary>
        private const double NoiseAmplitude = 8.66;

        /// <summary>
        /// The Ct a concentration gets on the test's dilution line (3.32 cycles per ten-fold), 0 for
        /// none.
        /// </summary>
        private static double TrueCt(double concentration)
        {
            // 3.3219 is log2(10), so the line assumes one doubling per cycle. For example, 1e4
            // gives 36 - 13.29 = 22.71, and a concentration of 0 maps to the no-Ct value.
            return concentration > 0 ? 36 - 3.3219 * Math.Log10(concentration) : 0;
        }

        /// <summary>
        /// One FAM detector "GAPDH"; each well (task, concentration, sample) amplifies as its
        /// concentration gives, standards know it; 40 cycles.
        /// </summary>
        private static Experiment Plate(int seed, params (AssayTaskType Task, double Concentration, string Sample)[] wells)
        {
            var exper = new Experiment(wells.Length);
            var detector = TestExperiments.AddDetector(exper, "GAPDH", new Dye("FAM", 1));
            for (int i = 0; i < wells.Length; i++)
            {
                // Only standards receive their known concentration; other wells get 0, even though
                // their curves still amplify at the concentration given.
                TestExperiments.AddTask(exper, i, detector, wells[i].Task,
                    wells[i].Task == AssayTaskType.Standard ? wells[i].Concentration : 0, wells[i].Sample);
            }
            // Seeds stay distinct per well and cycle while w * 41 + c is below 4099, as with 15
            // wells and c under 41. The seed multiplier moves each plate to its own range.
            TestExperiments.AddCycling(exper, 40, (ch, w, c) => TestExperiments.Amplification(c, TrueCt(wells[w].Concentration))
                + TestExperiments.Noise(seed * 4099 + w * 41 + c, NoiseAmplitude));
            return exper;
        }

        /// <summary>
        /// Five ten-fold standards in duplicate (wells 0-9), unknowns S1 (3e4, wells 10-11) and S2
        /// (5e2, wells 12-13), and a no-template control (well 14).
        /// </summary>
        private static (AssayTaskType, double, string)[] DilutionSeries()
        {
            // Level l fills wells 2l and 2l + 1. The (string)null cast gives the tuple a string
            // element, so the later entries fit the same list.
            var wells = Levels.SelectMany(c => Enumerable.Repeat((AssayTaskType.Standard, c, (string)null), 2)).ToList();
            wells.AddRange(Enumerable.Repeat((AssayTaskType.Unknown, 3e4, "S1"), 2));
            wells.AddRange(Enumerable.Repeat((AssayTaskType.Unknown, 5e2, "S2"), 2));
            // A concentration of 0 gives TrueCt 0, and the tests expect this curve never to reach
            // the threshold.
            wells.Add((AssayTaskType.Nc, 0, null));
            return wells.ToArray();
        }

        /// <summary>
        /// Prepares the Ct settings, lets the caller change them, and analyses as the application
        /// does.
        /// </summary>
        private static Experiment Analyse(Experiment exper, string algorithm, Action<CtAssayAnalysisSetting> adjust = null)
        {
            exper.Analysis.Setting.CtSetting.AlgorithmName = algorithm;
            AnalysisSettingHelper.PrepareCtAssaySettings(exper.Analysis.Setting.CtSetting.AssaySettings, exper);
            // The edit runs after preparation, so it changes the prepared values, and before
            // Execute, so the analysis sees it. Only the first assay setting is offered.
            adjust?.Invoke(exper.Analysis.Setting.CtSetting.AssaySettings.First());
            AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.None).Execute(exper);
            return exper;
        }

        private static double Ct(Experiment exper, int well, int channel = 0)
        {
            return exper.Analysis.Result.GetWcResult((short)well, channel).Ct;
        }

        /// <summary>
        /// Fractional cycle where a stored curve first reaches the level, linearly interpolated.
        /// </summary>
        private static double Crossing(double[] curve, double level)
        {
            // First throws when the curve never reaches the level, which is why the no-template
            // control is checked with Max instead.
            int j = Enumerable.Range(1, curve.Length - 1).First(i => curve[i - 1] < level && curve[i] >= level);
            // Returns one above the interpolated array position, so index i counts as cycle i + 1.
            // With curve[4] = 80, curve[5] = 120 and level 100, j is 5 and the result is 5.5.
            return j + (level - curve[j - 1]) / (curve[j] - curve[j - 1]);
        }

        [Theory]
        [InlineData("Default")]
        [InlineData("MaxSecondDerivative")]
        public void CtFollowsTheDilutionSeries(string algorithm)
        {
            var exper = Analyse(Plate(1, DilutionSeries()), algorithm);

            // Averages each level's duplicate wells; Cts rise as concentration falls, so
            // consecutive differences should sit near 3.32.
            var levelCts = Enumerable.Range(0, Levels.Length).Select(l => (Ct(exper, 2 * l) + Ct(exper, 2 * l + 1)) / 2).ToArray();
            for (int l = 1; l < Levels.Length; l++)
            {
                Assert.InRange(levelCts[l] - levelCts[l - 1], 2.9, 3.7);
            }
            Assert.Equal(0, Ct(exper, 14));
            // The stored curves are baseline-free and the written-back threshold is in their units.
            double threshold = exper.Analysis.Setting.CtSetting.AssaySettings.Single().Threshold;
            for (int w = 0; w < 14; w++)
            {
                // Agreement within 0.1 cycle shows that each reported Ct is where the stored curve
                // meets the written-back threshold.
                Assert.InRange(Crossing(exper.Analysis.CtData.GetIntensities(0, (short)w), threshold) - Ct(exper, w), -0.1, 0.1);
            }
            Assert.True(exper.Analysis.CtData.GetIntensities(0, 14).Max() < threshold);
        }

        [Fact]
        public void ManualThresholdAndBaselineAreKept()
        {
            var exper = Analyse(Plate(2, DilutionSeries()), "Linreg", setting =>
            {
                setting.AutomaticThreshold = false;
                setting.Threshold = 500;
                var well = setting.WellSettings.Find(0);
                well.AutomaticBaseline = false;
                well.BaselineStart = 4;
                well.BaselineEnd = 9;
            });

            var written = exper.Analysis.Setting.CtSetting.AssaySettings.Single();
            Assert.Equal(500, written.Threshold);
            Assert.Equal((4, 9), (written.WellSettings.Find(0).BaselineStart, written.WellSettings.Find(0).BaselineEnd));
            // An automatic well gets its baseline written back, ending before its take-off.
            var automatic = written.WellSettings.Find(8);
            // Well 8 is a 1e2 standard with a true Ct near 29.4, so its automatic baseline must
            // span at least five cycles and end at least three cycles before its Ct.
            Assert.InRange(automatic.BaselineEnd, automatic.BaselineStart + 5, Ct(exper, 8) - 3);
            for (int w = 0; w < 14; w++)
            {
                // Every stored curve must meet the manual threshold of 500 within 0.01 cycle of
                // its reported Ct.
                Assert.InRange(Crossing(exper.Analysis.CtData.GetIntensities(0, (short)w), 500) - Ct(exper, w), -0.01, 0.01);
            }
        }

        [Fact]
        public void StandardCurveGivesConcentrationsAndReplicateStatistics()
        {
            var exper = Analyse(Plate(3, DilutionSeries()), "Default");

            var curve = exper.Analysis.Result.StandardResults.Single();
            Assert.Equal(5, curve.NumberOfValidStandard);
            Assert.InRange(curve.Slop, -3.5, -3.1);
            Assert.True(curve.Correlation < -0.998);
            Assert.InRange(curve.Error, 0, 0.02);
            var concentrations = exper.Analysis.Result.WcResults.OrderBy(x => x.WellIndex).Select(x => x.Concentration).ToArray();
            // S1 is 3e4 and S2 is 5e2; both windows reach about a factor of 1.4 either side.
            Assert.All(new[] { 10, 11 }, w => Assert.InRange(concentrations[w], 2.1e4, 4.2e4));
            Assert.All(new[] { 12, 13 }, w => Assert.InRange(concentrations[w], 350, 700));
            Assert.Equal(0, concentrations[14]);

            var s1 = exper.Analysis.Result.ScResults.Single(x => x.Name == "S1");
            Assert.Equal(2, s1.WellCount);
            Assert.Equal((Ct(exper, 10) + Ct(exper, 11)) / 2, s1.CtMean, 9);
            // |a - b| / √2 is the n - 1 sample SD of two values.
            Assert.Equal(Math.Abs(Ct(exper, 10) - Ct(exper, 11)) / Math.Sqrt(2), s1.CtSD, 9);
            Assert.Equal((concentrations[10] + concentrations[11]) / 2, s1.ConcentrationMean, 6);
            // Standard groups are named by their concentration in 0.00E+00 form, so 1e4 becomes
            // 1.00E+04.
            var standard = exper.Analysis.Result.ScResults.Single(x => x.Name == "1.00E+04");
            Assert.Equal((AssayTaskType.Standard, 2), (standard.TaskType, standard.WellCount));
            Assert.InRange(standard.ConcentrationMean, 7e3, 1.4e4);
            // Five standard levels plus S1 and S2 make seven; the no-template control adds no
            // group.
            Assert.Equal(7, exper.Analysis.Result.ScResults.Count);
        }

        [Fact]
        public void ImportedStandardCurvesQuantifyAnotherExperiment()
        {
            // This plate holds only the ten duplicate standard wells, giving the extractor one
            // curve per well.
            var standards = Analyse(Plate(4, Levels.SelectMany(c => Enumerable.Repeat((AssayTaskType.Standard, c, (string)null), 2)).ToArray()), "Default");
            var imported = new StandardCurveExtractor().Extract(standards).ToList();
            var assay = imported.Single();
            Assert.Equal(("GAPDH", "FAM", 10), (assay.DetectorName, assay.DyeName, assay.Curves.Count));
            Assert.All(assay.Curves, x => Assert.True(x.Intensities.Length == 40 && x.BaselineEnd > x.BaselineStart));

            var exper = Plate(5, (AssayTaskType.Unknown, 3e4, "S1"), (AssayTaskType.Unknown, 3e4, "S1"), (AssayTaskType.Unknown, 5e2, "S2"), (AssayTaskType.Nc, 0, null));
            exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting = true;
            exper.Analysis.Setting.StdCurveSetting.ImportedSetting.ImportedAssays.AddRange(imported);
            // The imported assays are added before these two calls, which read them. This plate
            // has no standards, so its standard curve must come from the imported ones.
            AnalysisSettingHelper.PrepeareUsedImportedStdCurves(exper);
            AnalysisSettingHelper.SuggestUsedImportedStdCurves(exper);
            Analyse(exper, "Default");

            var result = exper.Analysis.Result;
            Assert.Equal(10, result.ExWcResults.Count);
            Assert.Equal(5, result.StandardResults.Single().NumberOfValidStandard);
            Assert.InRange(result.StandardResults.Single().Slop, -3.5, -3.1);
            Assert.All(new[] { 0, 1 }, w => Assert.InRange(result.GetWcResult((short)w, 0).Concentration, 2.1e4, 4.2e4));
            Assert.InRange(result.GetWcResult(2, 0).Concentration, 350, 700);
            Assert.Equal(0, result.GetWcResult(3, 0).Ct);
            // Replicate groups include the imported standards: the 1e3 level counts two wells.
            Assert.Equal(2, result.ScResults.Single(x => x.Name == "1.00E+03").WellCount);
        }

        /// <summary>
        /// Channel gain tables: measured up to gain 6, GainZoom (1.35) per step above.
        /// </summary>
        private static double Gain(int channel, int gain)
        {
            // Channel 0 rises 1.4-fold per step from 100, and channel 1 rises 1.3-fold from 50.
            // For example, Gain(1, 7) = 50 × 1.3^5 × 1.35 ≈ 250.6.
            double step = channel == 0 ? 1.4 : 1.3, scale = channel == 0 ? 100 : 50;
            return scale * Math.Pow(step, Math.Min(gain, 6) - 1) * Math.Pow(1.35, Math.Max(0, gain - 6));
        }

        [Fact]
        public void CrosstalkIsRemovedAtTheReadingTemperatureAndGain()
        {
            // FAM's coefficients were measured at gain 4, from 40 to 69 degrees; the plate is read
            // at 72 degrees (extrapolated coefficients) with FAM at gain 5 and HEX at gain 7 (above
            // the measured gains).
            Func<int, double, double> coefficient = (ch, t) => ch == 0 ? 1000 + 5 * (t - 40) : 200 - 2 * (t - 40);
            // The HEX signal per unit of FAM is 136 / 1160 ≈ 0.117 at 72 degrees, times HEX's gain
            // ratio 250.6 / 109.9 ≈ 2.28, times FAM's 274.4 / 384.2 ≈ 0.714, giving about 0.191.
            double spill = coefficient(1, 72) / coefficient(0, 72) * Gain(1, 7) / Gain(1, 4) * Gain(0, 4) / Gain(0, 5);

            var exper = new Experiment(2);
            var detector = TestExperiments.AddDetector(exper, "D", new Dye("FAM", 1), new Dye("HEX", 2));
            TestExperiments.AddTask(exper, 0, detector, AssayTaskType.Unknown);
            TestExperiments.AddTask(exper, 1, detector, AssayTaskType.Unknown);
            var fam = new double[2, 41];
            TestExperiments.AddCycling(exper, 40, (ch, w, c) =>
            {
                if (ch == 0)
                {
                    // Each FAM value is stored so the HEX call can add the same value times spill.
                    // This needs channel 0 to be generated before channel 1 for each well and
                    // cycle, or fam[w, c] is still 0.
                    return fam[w, c] = TestExperiments.Amplification(c, w == 0 ? 20 : 0) + TestExperiments.Noise(w * 41 + c, NoiseAmplitude);
                }
                return TestExperiments.Amplification(c, w == 1 ? 24 : 0, 500, 4000) + TestExperiments.Noise(4099 + w * 41 + c, NoiseAmplitude)
                    + spill * fam[w, c];
            });
            // Every read moves to 72 degrees, past the 40 to 69 range that MeltIntensities covers.
            exper.RawData.ForEach(x => x.Temp = 72);
            exper.Calibration.CrosstalkEnabled = true;
            exper.Calibration.Gain.Gains = new byte[] { 5, 7 };
            exper.GainSetting.GainZoom = 1.35;
            exper.GainSetting.CrosstalkFlag = 1;
            for (int ch = 0; ch < 2; ch++)
            {
                exper.Calibration.Crosstalk.Gains.Add(new ChannelGain
                {
                    Channel = ch,
                    MaxGain = 6,
                    Intensities = Enumerable.Range(1, 6).Select(g => Gain(ch, g)).ToArray()
                });
            }
            exper.Calibration.Crosstalk.DyeCoes.Add(new DyeCoe
            {
                DyeName = "FAM",
                Gains = new byte[] { 4, 4 },
                Intensities = new[] { coefficient(0, 60), coefficient(1, 60) },
                StartTemp = 40,
                MeltIntensities = Enumerable.Range(0, 2).Select(ch => Enumerable.Range(40, 30).Select(t => coefficient(ch, t)).ToArray()).ToArray()
            });
            Analyse(exper, "Default");

            // With the spill removed, HEX in well 0 holds only noise and gets no Ct, while FAM in
            // well 0 and HEX in well 1 keep theirs.
            Assert.Equal(0, Ct(exper, 0, 1));
            Assert.True(Ct(exper, 0, 0) > 0 && Ct(exper, 1, 1) > 0);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WellScaleIsNormalisedOut(bool passiveReference)
        {
            // Well 2 gets half the light of well 1 in every channel; ROX (channel 3) is in no assay.
            // Both wells also hold a second detector on FAM; well 0 is empty, its proportion unusable.
            var exper = new Experiment(3);
            var fam = new Dye("FAM", 1);
            var detector = TestExperiments.AddDetector(exper, "D", fam);
            var second = TestExperiments.AddDetector(exper, "E", fam);
            exper.Dye_Collection.Add(new Dye("ROX", 3));
            for (int w = 1; w < 3; w++)
            {
                TestExperiments.AddTask(exper, w, detector, AssayTaskType.Unknown);
                TestExperiments.AddTask(exper, w, second, AssayTaskType.Unknown);
            }
            // ROX reads a flat 2000 on channel index 2, and every channel of well 2 is scaled by
            // 0.5.
            TestExperiments.AddCycling(exper, 40, (ch, w, c) =>
                (w == 1 ? 1 : 0.5) * ((ch == 2 ? 2000 : TestExperiments.Amplification(c, 26)) + TestExperiments.Noise(ch * 4099 + w * 41 + c, NoiseAmplitude)));
            if (passiveReference)
            {
                exper.Experiment_Property.PassiveReferenceDyeName = "ROX";
            }
            else
            {
                exper.Calibration.FlrProportionEnabled = true;
                // Well 2's proportion is half of well 1's, matching its halved light.
                exper.Calibration.FlrProportion.Proportions = new[] { 0.05, 1, 0.5 };
            }
            Analyse(exper, "Default");

            // Without normalisation, a curve that doubles each cycle but is halved in height would
            // reach a fixed threshold about one cycle later, well outside this ±0.4 window.
            Assert.InRange(Ct(exper, 2) - Ct(exper, 1), -0.4, 0.4);
        }

        [Fact]
        public void QcFlagsAmplifiedNegativeAndSilentPositiveControls()
        {
            // Controls get no known concentration but still amplify by their given value: well 0
            // is an amplifying negative control and well 3 a silent positive one.
            var exper = Analyse(Plate(8, (AssayTaskType.Nc, 1e3, null), (AssayTaskType.Nc, 0, null),
                (AssayTaskType.Pc, 1e4, null), (AssayTaskType.Pc, 0, null), (AssayTaskType.Unknown, 0, "S")), "Default");
            var qc = new QcSetting();
            qc.Rules.Add(new QcRule { RuleId = KnownQcRules.NcAmp, IsUsed = true, Value = 38 });
            qc.Rules.Add(new QcRule { RuleId = KnownQcRules.PcNoAmp, IsUsed = true, Value = 35 });
            qc.Rules.Add(new QcRule { RuleId = KnownQcRules.UnkNoAmp, IsUsed = false, Value = 35 });

            var results = new QcAlg().Execute(exper, qc);

            // Rules come back in the order they were added, listing only the wells that break
            // them. The silent unknown in well 4 is absent because UnkNoAmp is not in use.
            Assert.Equal(new[] { (KnownQcRules.NcAmp, 0), (KnownQcRules.PcNoAmp, 3) },
                results.SelectMany(r => r.Wells.Select(w => (r.RuleId, w))).ToArray());
        }
    }
}
