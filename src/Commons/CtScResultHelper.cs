/*
 * Builds grouped Ct and concentration summaries for one assay and appends them to the experiment's
 * ScResults. Wells that have results for the assay are paired with their assay task. Standards are
 * grouped by concentration, taken either from an imported standard-curve setting or from the
 * plate's own standard wells, and unknown samples are grouped by SampleId. Each group is
 * summarized by the second Calculate overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public static class CtScResultHelper
    {
        public static void Calculate(Experiment exper, Assay assay)
        {
            var channelIndex = assay.ChannelIndex;
            var detectorName = assay.Detector.Name; 

            // Only results whose well and channel resolve to this same assay object are kept.
            var wcResults = exper.Analysis.Result.WcResults.Where(x => exper.GetAssay(x.WellIndex, x.ChannelIndex) == assay).ToArray();

            var items = exper.Plate.Wells.Select(x => new Well2AssayTask { Well = x })
                .Where(x => wcResults.Any(r => r.WellIndex == x.Well.WellIndex)).ToArray();
            // A well's task is looked up by detector first and then by assay; wells with no match
            // are dropped on the next line.
            foreach (var item in items)
            {
                var t = item.Well.Tasks.FirstOrDefault(x => x.Detector == assay.Detector);
                if (t == null) continue;
                item.Task = t.AssayTasks.FirstOrDefault(x => x.Assay == assay);
            }
            items = items.Where(x => x.Task != null).ToArray();

            //加入标准品结果
            if(exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
            {
                var usedAssay = exper.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.Find(assay);
                // A missing used assay or a negative imported id adds no standard results at all.
                if (usedAssay != null && usedAssay.ImportedAssayId >= 0)
                {
                    var exWcResults = exper.Analysis.Result.ExWcResults.Where(x => exper.GetAssay(x.WellIndex, x.ChannelIndex) == assay).ToArray();
                    foreach (var g in exper.Analysis.Setting.StdCurveSetting.ImportedSetting.GetImportedAssay(usedAssay).Curves.GroupBy(x => x.Concentration).ToArray())
                    {
                        var groupResults = new List<CtWcResult>();
                        var result = new CtScResult(ConcentrationHelper.Format(g.First().Concentration), assay, AssayTaskType.Standard);
                        foreach (var curve in g)
                        {
                            // External well indexes are offset by the plate's well count, so on a
                            // 96-well plate an external index of 2 is looked up as well 98.
                            var wi = exper.Analysis.Setting.StdCurveSetting.ImportedSetting.GetExWellIndex(usedAssay, curve) + exper.GetWellCount();
                            var wr = exWcResults.FirstOrDefault(x => x.WellIndex == wi);
                            if (wr != null) groupResults.Add(wr);
                        }
                        // A concentration group with no matching result is still added, with zero
                        // means and a WellCount of 0.
                        Calculate(result, groupResults.ToArray());
                        exper.Analysis.Result.ScResults.Add(result);
                    }

                }
            }
            else
            {
                //加入标准品结果
                var std = items.Where(x => x.Task.TaskType == AssayTaskType.Standard).GroupBy(x => x.Task.KnownConcentration).ToArray();
                for (int i = 0, c = std.Length; i < c; i++)
                {
                    var wellGroup = std[i];
                    var item = wellGroup.First();
                    var result = new CtScResult(ConcentrationHelper.Format(item.Task.KnownConcentration), assay, item.Task.TaskType);
                    var wdResults = wcResults.Where(x => wellGroup.Any(y => y.Well.WellIndex == x.WellIndex)).ToArray();
                    Calculate(result, wdResults);
                    exper.Analysis.Result.ScResults.Add(result);
                }
            }
            //加入样本结果
            var samples = items.Where(x => x.Task.TaskType == AssayTaskType.Unknown && !string.IsNullOrEmpty(x.Well.SampleId)).GroupBy(x => x.Well.SampleId).ToArray();
            for (int i = 0, c = samples.Length; i < c; i++)
            {
                var wellGroup = samples[i];
                var item = wellGroup.First();
                var result = new CtScResult(item.Well.SampleId, assay, item.Task.TaskType);
                var wdResults = wcResults.Where(x => wellGroup.Any(y => y.Well.WellIndex == x.WellIndex)).ToArray();
                Calculate(result, wdResults);
                exper.Analysis.Result.ScResults.Add(result);
            }
        }

        public static void Calculate(CtScResult result, CtWcResult[] wdResults)
        {
            result.CtMean = 0;
            result.CtSD = 0;
            result.ConcentrationMean = 0;
            result.ConcentrationSD = 0;
            // Wells with a Ct of 0 or below are excluded from the Ct and concentration statistics
            // and from WellCount.
            wdResults = wdResults.Where(x => x.Ct > 0).ToArray();
            result.WellCount = (short)wdResults.Count();
            if (wdResults.Length == 0) return;
            result.CtMean = wdResults.Average(x => x.Ct);
            result.ConcentrationMean = wdResults.Average(x => x.Concentration);

            // With one well, the means are set and both standard deviations stay 0.
            if (wdResults.Count() < 2) return;
            // This is the sample standard deviation with n−1. For example, Ct values 20 and 22
            // give a mean of 21 and an SD of sqrt(2/1) ≈ 1.414.
            result.CtSD = Math.Sqrt(wdResults.Sum(x => Math.Pow(x.Ct - result.CtMean, 2)) / (wdResults.Count() - 1));
            result.ConcentrationSD = Math.Sqrt(wdResults.Sum(x => Math.Pow(x.Concentration - result.ConcentrationMean, 2)) / (wdResults.Count() - 1));
        }

        /// <summary>
        /// Pairs a plate well with its matching assay task; Task stays null until a match is found.
        /// </summary>
        private class Well2AssayTask
        {
            public Well Well;
            public AssayTask Task;
        }
    }
}
