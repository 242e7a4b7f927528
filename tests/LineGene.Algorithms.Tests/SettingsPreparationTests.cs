/*
 * Tests how AnalysisSettingHelper rebuilds saved analysis settings from the current plate.
 * Settings that still match a detector or assay on a well keep the user's values. Missing ones get
 * defaults. Settings for detectors on no well are dropped. The "ForNoResult" variant instead keeps
 * every assay and clears the per-well settings.
 */
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// J13: analysis settings are rebuilt from the plate, keeping earlier choices.
    /// </summary>
    public class SettingsPreparationTests
    {
        [Fact]
        public void CtSettingsKeepOldChoicesDefaultNewAssaysAndDropRemovedOnes()
        {
            var exper = new Experiment(3);
            var kept = TestExperiments.AddDetector(exper, "GAPDH", new Dye("FAM", 1));
            var added = TestExperiments.AddDetector(exper, "ACTB", new Dye("HEX", 2));
            // RNaseP is added as a detector but placed in no well, so the prepare call should drop
            // its setting.
            var removed = TestExperiments.AddDetector(exper, "RNaseP", new Dye("ROX", 3));
            TestExperiments.AddTask(exper, 0, kept, AssayTaskType.Unknown);
            TestExperiments.AddTask(exper, 1, kept, AssayTaskType.Unknown);
            TestExperiments.AddTask(exper, 1, added, AssayTaskType.Unknown);
            var settings = exper.Analysis.Setting.CtSetting.AssaySettings;
            // A saved GAPDH setting with a manual threshold of 500 and a manual baseline of cycles
            // 3 to 12 for well 0.
            var old = new CtAssayAnalysisSetting(kept.Assays[0]) { AutomaticThreshold = false, Threshold = 500 };
            old.WellSettings.Add(new WellBaselineSetting { WellIndex = 0, AutomaticBaseline = false, BaselineStart = 3, BaselineEnd = 12 });
            settings.Add(old);
            settings.Add(new CtAssayAnalysisSetting(removed.Assays[0]));

            AnalysisSettingHelper.PrepareCtAssaySettings(settings, exper);

            // Order follows the plate: the kept GAPDH first, then the added ACTB; RNaseP is gone.
            Assert.Equal(new[] { kept.Assays[0], added.Assays[0] }, settings.Select(x => x.Assay));
            var keptSetting = settings.Find(kept.Assays[0], ExperimentType.Quantification);
            Assert.False(keptSetting.AutomaticThreshold);
            Assert.Equal(500, keptSetting.Threshold);
            // GAPDH sits in wells 0 and 1. Well 0 keeps its manual baseline, and well 1 gets a new
            // automatic one.
            Assert.Equal(new short[] { 0, 1 }, keptSetting.WellSettings.Select(x => x.WellIndex));
            Assert.Equal(12, keptSetting.WellSettings.Find(0).BaselineEnd);
            Assert.True(keptSetting.WellSettings.Find(1).AutomaticBaseline);
            var addedSetting = settings.Find(added.Assays[0], ExperimentType.Quantification);
            Assert.True(addedSetting.AutomaticThreshold && addedSetting.AutomaticBaseline);
            Assert.Equal(new short[] { 1 }, addedSetting.WellSettings.Select(x => x.WellIndex));

            // Without results, every assay on the experiment keeps a setting, including RNaseP (3
            // in total). The threshold survives, but all well settings are cleared.
            AnalysisSettingHelper.PrepareCtAssaySettingsForNoResult(settings, exper);

            Assert.Equal(3, settings.Count);
            Assert.Equal(500, settings.Find(kept.Assays[0], ExperimentType.Quantification).Threshold);
            Assert.All(settings, x => Assert.Empty(x.WellSettings));
        }

        [Fact]
        public void DetectorSettingsCarryOverByDetectorAndChannel()
        {
            var exper = new Experiment(2);
            // rs123 carries two dyes, so it has two assays. Melt and HRM settings are per assay,
            // giving three in all.
            var snp = TestExperiments.AddDetector(exper, "rs123", new Dye("FAM", 1), new Dye("HEX", 2));
            var other = TestExperiments.AddDetector(exper, "rs456", new Dye("ROX", 3));
            TestExperiments.AddTask(exper, 0, snp, AssayTaskType.Unknown);
            TestExperiments.AddTask(exper, 1, other, AssayTaskType.Unknown);
            var setting = exper.Analysis.Setting;
            setting.SnpSetting.DetectorSettings.Add(new SnpDetectorAnalysisSetting { DetectorName = "rs123", DataKind = SnpAnalysisDataKind.Ct, IsKeepManualCalls = true });
            // A setting for a detector no longer on the plate, which must be dropped.
            setting.SnpSetting.DetectorSettings.Add(new SnpDetectorAnalysisSetting { DetectorName = "gone" });
            // Saved melt and HRM settings only for rs123's second assay, the HEX one.
            var oldMelt = AnalysisSettingHelper.CreateDefaultMeltAssayAnalysisSetting(snp.Assays[1]);
            oldMelt.Used = true;
            oldMelt.MinTm = 5;
            setting.MeltSetting.AssaySettings.Add(oldMelt);
            var oldHrm = AnalysisSettingHelper.CreateDefaultHRMAssayAnalysisSetting(snp.Assays[1]);
            oldHrm.Used = false;
            oldHrm.PreMeltStart = 70;
            setting.HRMSetting.HRMAssaySettings.Add(oldHrm);

            AnalysisSettingHelper.PrepareSnpDetectorSettings(setting.SnpSetting.DetectorSettings, exper);
            AnalysisSettingHelper.PrepareMeltDetectorSettings(setting.MeltSetting.AssaySettings, exper);
            AnalysisSettingHelper.PrepareHrmDetectorSettings(setting.HRMSetting.HRMAssaySettings, exper);

            Assert.Equal(new[] { "rs123", "rs456" }, setting.SnpSetting.DetectorSettings.Select(x => x.DetectorName));
            Assert.Equal(SnpAnalysisDataKind.Ct, setting.SnpSetting.FindSetting("rs123").DataKind);
            Assert.Equal(SnpAnalysisDataKind.Relative, setting.SnpSetting.FindSetting("rs456").DataKind);
            // Order is rs123 FAM, rs123 HEX, rs456 ROX. Only the HEX entry keeps its saved Used
            // and MinTm or PreMeltStart values. The others get defaults: melt Used off with MinTm
            // 1, and HRM Used on with PreMeltStart 75.8.
            Assert.Equal(new[] { false, true, false }, setting.MeltSetting.AssaySettings.Select(x => x.Used));
            Assert.Equal(new double[] { 1, 5, 1 }, setting.MeltSetting.AssaySettings.Select(x => x.MinTm));
            Assert.Equal(new[] { true, false, true }, setting.HRMSetting.HRMAssaySettings.Select(x => x.Used));
            Assert.Equal(new double[] { 75.8, 70, 75.8 }, setting.HRMSetting.HRMAssaySettings.Select(x => x.PreMeltStart));
        }
    }
}
