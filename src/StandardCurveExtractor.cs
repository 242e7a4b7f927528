/*
 * Collects standard-curve data from an experiment with quantification results by rerunning Ct
 * analysis. For each analyzed target it gathers the standard wells' concentrations, calibrated
 * intensities and baseline ranges. It returns null when there are no quantification results.
 */
namespace PellaRa.LineGene.Algorithms
{
    using System.Collections.Generic;
    using System.Linq;
    using PellaRa.LineGene.Algorithms.Commons;
    using PellaRa.LineGene.Models;

    /// <summary>
    /// 标准曲线数据类.
    /// </summary>
    public class StandardCurveExtractor
    {
        public IEnumerable<ImportedStdCurveAssay> Extract(Experiment exper)
        {
            if (!exper.HasQuanResult())
                return null;

            var ctContext = new CtAnalysisAlgorithm().ExecuteReturnContext(exper);

            var targets = ctContext.GetAllAnalyzedTargets();
            List<ImportedStdCurveAssay> items = new List<ImportedStdCurveAssay>();
            short assayId = 0;
            foreach (var target in targets)
            {
                // Ids start at 1. The item is added before wells are filtered, so a target with no
                // qualifying wells still appears with no curves.
                ImportedStdCurveAssay tmpItem = new ImportedStdCurveAssay
                {
                    AssayId = ++assayId,
                    DetectorName = target.Detector.Name,
                    DyeName = target.Assay.DyeName,
                    AssayName = target.Assay.Name
                };
                items.Add(tmpItem);

                // Only standard wells with a positive Ct and a positive known concentration are
                // used.
                var wells = target.Wells.Where(x => x.Ct > 0
                && x.TaskType == AssayTaskType.Standard
                && x.KnownConcentration > 0).ToArray();

                foreach (var well in wells)
                {
                    var setting = target.CtSetting.WellSettings.Find(well.WellIndex);
                    // Calibrated intensities below 0.01 are raised to 0.01, and the baseline
                    // bounds are cast to short.
                    tmpItem.Curves.Add(new ImportedStdCurveItem
                    {
                        Concentration = well.KnownConcentration,
                        Intensities = ctContext.GetCalibratedIntensities(target.ChannelIndex, well.WellIndex)
                                .Select(x => x < 0.01 ? 0.01 : x)
                                .ToArray(),
                        BaselineStart = (short)setting.BaselineStart,
                        BaselineEnd = (short)setting.BaselineEnd,
                    });
                }
            }
            return items;
        }
        
    }
}
