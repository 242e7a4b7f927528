/*
 * Keeps an experiment's per-assay and per-detector analysis settings in step with what its plate
 * uses. Each Prepare method follows one pattern: deep-clone the current collection as a snapshot,
 * clear the collection in place, then walk the used wells, detectors or assays. For each one it
 * adds back either the matching old entry or a fresh default, so settings for items no longer
 * present are dropped and surviving ones keep their values. The Create methods supply those
 * defaults. SuggestUsedImportedStdCurves fills in imported standard-curve ids for the used-assay
 * list.
 */
using System.Linq;

using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public class AnalysisSettingHelper
    {
        public static void PrepareCtAssaySettings(CtAssayAnalysisSettingCollection ctAssaySettings, Experiment exper)
        {
            // The snapshot must be taken before Clear, since the lookups of old values below read
            // from it while the live collection is refilled.
            var oldGroup = ctAssaySettings.DeepClone();
            ctAssaySettings.Clear();

            foreach (var well in exper.Plate.Wells)
            {
                foreach (var dt in well.Tasks)
                {
                    foreach (var assay in dt.Assays)
                    {
                        //copy old settings
                        var oldCtAnalysisSetting = oldGroup.Find(assay, exper.Experiment_Property.ExperimentType);
                        // Looking in the live collection first means an assay met again in a later
                        // well reuses its entry and only gains another well setting; e.g. an assay
                        // in wells 3 and 5 ends with one assay setting holding two well settings.
                        var newCtSetting = ctAssaySettings.Find(assay, exper.Experiment_Property.ExperimentType);
                        if (newCtSetting == null)
                        {
                            if (oldCtAnalysisSetting == null)
                            {
                                newCtSetting = CreateCtAssayAnalysisSetting(assay);
                                newCtSetting.WellSettings = new WellBaselineSettingCollection();
                            }
                            else
                            {
                                newCtSetting = oldCtAnalysisSetting.DeepClone();
                                // Cloned well settings are cleared so that only wells still on the
                                // plate are added back below.
                                newCtSetting.WellSettings.Clear();
                            }
                            ctAssaySettings.Add(newCtSetting);
                        }

                        WellBaselineSetting oldWellSetting = null;
                        if (oldCtAnalysisSetting != null)
                        {
                            // Old per-well baseline settings are matched by WellIndex; a well with
                            // none gets a new default from CreateWellBaselineSetting.
                            oldWellSetting = oldCtAnalysisSetting.WellSettings.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                        }
                        if (oldWellSetting == null)
                        {
                            oldWellSetting = CreateWellBaselineSetting(well.WellIndex);
                        }
                        newCtSetting.WellSettings.Add(oldWellSetting);
                    }
                }
            }
        }

        /// <summary>
        /// Same rebuild as PrepareCtAssaySettings but driven by the experiment's detector list
        /// instead of the plate's wells, so assay settings exist without any well settings and
        /// every WellSettings collection ends up empty.
        /// </summary>
        public static void PrepareCtAssaySettingsForNoResult(CtAssayAnalysisSettingCollection ctAssaySettings, Experiment exper)
        {
            var oldGroup = ctAssaySettings.DeepClone();
            ctAssaySettings.Clear();

            foreach (var detector in exper.Detector_Collection)
            {
                foreach (var assay in detector.Assays)
                {
                    var oldCtAnalysisSetting = oldGroup.Find(assay, exper.Experiment_Property.ExperimentType);
                    var newCtSetting = ctAssaySettings.Find(assay, exper.Experiment_Property.ExperimentType);
                    if (newCtSetting == null)
                    {
                        if (oldCtAnalysisSetting == null)
                        {
                            newCtSetting = CreateCtAssayAnalysisSetting(assay);
                            newCtSetting.WellSettings = new WellBaselineSettingCollection();
                        }
                        else
                        {
                            newCtSetting = oldCtAnalysisSetting.DeepClone();
                            newCtSetting.WellSettings.Clear();
                        }
                        ctAssaySettings.Add(newCtSetting);
                    }
                }
            }
        }

        static CtAssayAnalysisSetting CreateCtAssayAnalysisSetting(Assay assay)
        {
            return new CtAssayAnalysisSetting(assay)
            {
                AutomaticBaseline = true,
                AutomaticThreshold = true
            };
        }

        static WellBaselineSetting CreateWellBaselineSetting(short wellIndex)
        {
            return new WellBaselineSetting
            {
                WellIndex = wellIndex,
                UseDetectorSetting = true,
                AutomaticBaseline = true
            };
        }

        /// <summary>
        /// Does nothing unless imported standard curves are in use. Otherwise it rebuilds
        /// UsedAssays in detector-name then channel order, keeping an existing entry when Find
        /// matches the assay and otherwise adding a new entry built from the detector name, channel
        /// and assay name.
        /// </summary>
        public static void PrepeareUsedImportedStdCurves(Experiment exper)
        {
            if (exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting == false)
                return;

            var assays = exper.GetPlateUsedAssays().OrderBy(x => x.Detector.Name).ThenBy(x => x.ChannelIndex).ToArray();
            var usedAssays = exper.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.DeepClone();
            exper.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.Clear();

            foreach (var assay in assays)
            {
                var usedAssay = usedAssays.Find(assay);
                if (usedAssay == null)
                {
                    exper.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.Add(new ImportedStdCurveUsedAssay
                    {
                        DetectorName = assay.Detector.Name,
                        ChannelIndex = assay.ChannelIndex,
                        AssayName = assay.Name
                    });
                }
                else
                {
                    exper.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.Add(usedAssay);
                }
            }
        }

        public static void SuggestUsedImportedStdCurves(Experiment exper)
        {
            var importedAssays = exper.Analysis.Setting.StdCurveSetting.ImportedSetting.ImportedAssays;

            foreach (var usedAssay in exper.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays)
            {
                // Reset before matching, so -1 remains whenever no imported assay shares the dye.
                usedAssay.ImportedAssayId = -1;
                // First throws when no detector has the stored name or that detector has no assay
                // on the stored channel.
                var currentAssay = exper.Detector_Collection.First(x => x.Name == usedAssay.DetectorName).Assays.First(x => x.ChannelIndex == usedAssay.ChannelIndex);
                // A match on both detector name and dye is preferred; the dye-only search below is
                // the fallback and takes the first imported assay with that dye.
                var matchedImportedAssay = importedAssays.FirstOrDefault(x => x.DetectorName == currentAssay.Detector.Name && x.DyeName == currentAssay.DyeName);
                if (matchedImportedAssay != null)
                {
                    usedAssay.ImportedAssayId = matchedImportedAssay.AssayId;
                }
                else
                {
                    matchedImportedAssay = importedAssays.FirstOrDefault(x => x.DyeName == currentAssay.DyeName);
                    if (matchedImportedAssay != null)
                        usedAssay.ImportedAssayId = matchedImportedAssay.AssayId;
                }
            }
        }

        /// <summary>
        /// Builds one setting per detector the plate uses, matched by detector name; matching old
        /// settings are reused as the objects taken from the clone, and new detectors get the
        /// default.
        /// </summary>
        public static void PrepareSnpDetectorSettings(SnpDetectorAnalysisSettingCollection settings, Experiment exper)
        {
            var oldSettings = settings.DeepClone();
            settings.Clear();

            foreach (var detector in exper.Plate.GetUsedDetectors())
            {
                var old = oldSettings.FirstOrDefault(x => x.DetectorName == detector.Name);
                if (old == null)
                {
                    old = CreateDefaultSnpDetectorAnalysisSetting(detector.Name);
                }
                settings.Add(old);
            }
        }
        public static SnpDetectorAnalysisSetting CreateDefaultSnpDetectorAnalysisSetting(string detectorName)
        {
            return new SnpDetectorAnalysisSetting
            {
                DetectorName = detectorName,
                DataKind = SnpAnalysisDataKind.Relative,
                IsKeepManualCalls = false,
                CycleIndex = 0
            };
        }

        /// <summary>
        /// Same defaults as CreateDefaultSnpDetectorAnalysisSetting plus the tube name.
        /// </summary>
        public static SnpDetectorAnalysisSetting CreateDefaultSnpDetectorAnalysisSettingByTubeName(string detectorName, string tubeName)
        {
            return new SnpDetectorAnalysisSetting
            {
                DetectorName = detectorName,
                DataKind = SnpAnalysisDataKind.Relative,
                IsKeepManualCalls = false,
                CycleIndex = 0,
                tubeName = tubeName
            };

        }
        public static MeltAssayAnalysisSetting CreateDefaultMeltAssayAnalysisSetting(Assay assay)
        {
            return new MeltAssayAnalysisSetting(assay)
            {
                Used = false,
                MaxWidth = 7,
                MinTm = 1,
                MinWidth = 1,
                MinTem = -1,
                MaxTem = -1
            };
        }
        /// <summary>
        /// A null collection is left as is. Each used assay gets a fresh default. When an old
        /// setting exists for the same detector name and channel index, its Used, peak and
        /// temperature fields are copied over, and any field not copied keeps the default's value.
        /// </summary>
        public static void PrepareMeltDetectorSettings(MeltAssayAnalysisSettingCollection meltAssaySettings, Experiment exper)
        {
            if (meltAssaySettings == null)
                return;

            var oldMeltSettings = meltAssaySettings.DeepClone();
            meltAssaySettings.Clear();

            foreach (var assay in exper.Plate.GetUsedAssays())
            {
                var old = oldMeltSettings.FirstOrDefault(x => x.DetectorName == assay.Detector.Name && x.ChannelIndex == assay.ChannelIndex);
                var mas = CreateDefaultMeltAssayAnalysisSetting(assay);
                if (old != null)
                {
                    mas.Used = old.Used;
                    mas.MinTm = old.MinTm;
                    mas.MaxWidth = old.MaxWidth;
                    mas.MinWidth = old.MinWidth;
                    mas.PeakCloseFactor = old.PeakCloseFactor;
                    mas.PeakSpace = old.PeakSpace;
                    mas.MinTem = old.MinTem;
                    mas.MaxTem = old.MaxTem;
                }
                meltAssaySettings.Add(mas);
            }
        }

        /// <summary>
        /// New HRM settings start as used, with fixed pre- and post-melt temperature windows that
        /// PrepareHrmDetectorSettings overwrites with any saved values.
        /// </summary>
        public static HRMAssayAnalysisSetting CreateDefaultHRMAssayAnalysisSetting(Assay assay)
        {
            return new HRMAssayAnalysisSetting(assay)
            {
                Used = true,
                PreMeltStart = 75.8,
                PreMeltStop = 76.3,
                PostMeltStart = 85.112,
                PostMeltStop = 85.831
            };
        }
        /// <summary>
        /// Unlike the melt version there is no null check, and DeepClone is called on settings
        /// directly. Matching and copying follow PrepareMeltDetectorSettings, carrying over Used
        /// and the four pre/post-melt bounds.
        /// </summary>
        public static void PrepareHrmDetectorSettings(HRMAssayAnalysisSettingCollection settings, Experiment exper)
        {
            var oldHRMSettings = settings.DeepClone();
            settings.Clear();

            foreach (var assay in exper.Plate.GetUsedAssays())
            {
                var old = oldHRMSettings.FirstOrDefault(x => x.DetectorName == assay.Detector.Name && x.ChannelIndex == assay.ChannelIndex);
                var has = CreateDefaultHRMAssayAnalysisSetting(assay);
                if (old != null)
                {
                    has.Used = old.Used;
                    has.PreMeltStart = old.PreMeltStart;
                    has.PreMeltStop = old.PreMeltStop;
                    has.PostMeltStart = old.PostMeltStart;
                    has.PostMeltStop = old.PostMeltStop;
                }
                settings.Add(has);
            }
        }
    }
}
