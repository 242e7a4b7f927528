/*
 * Runs melt analysis over a whole experiment. It builds a context with calibrated melt data and
 * analyzes each used assay in turn as the context's current target. It then copies the per-assay
 * results into the experiment and fills in peak thresholds and valid-peak counts. The context
 * carries state between these steps, so a target must be set before it is analyzed, and results
 * must be accepted before peak counting reads them.
 */
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;
using System;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Melt
{
	public class MeltAnalysisAlgorithm : IAnalysisAlgorithm
	{
		public void Execute(Experiment exper)
		{
			var context = this.CreateAnalyzeAlgorithmContext(exper);
			context.Logger.Info("Melt Analysis start.");

			Action<Assay, double> analyzeTarget = (assay, _target_temp) =>
			{
				context.SetCurrentTarget(assay);
				this.AnalyzeCurrentTarget(context, _target_temp);
			};

			// Stays 0 when the chosen stage has no raw data; otherwise it is the highest channel
			// temperature of the highest-indexed cycle, e.g. channel temps 94.8 and 95.1 give
			// 95.1.
			double target_temp=0;
			short usestage = exper.Analysis.Setting.MeltSetting.UsedStageIndex;
			var data = exper.RawData.Where(x => x.StageIndex == usestage).ToArray();
			if (data != null && data.Length > 0)
			{
				target_temp = data.OrderBy(x => x.CycleIndex).ToArray().Last().ChannelTemp.Max();
			}

			foreach (var registerAssay in exper.Plate.GetUsedAssays())
			{
                analyzeTarget(registerAssay, target_temp);
			}

			context.Logger.Info("Accept melt analyzed result.");
			context.AcceptAnalyzedResult();

			var meltPeakCountAlgorithm = new MeltPeakCountAlgorithm();

			// A threshold of -1 on the first assay result decides automatic thresholds for every
			// assay, and this check needs at least one assay result.
			if (exper.Analysis.Result.MeltResult.AssayResults.First().PeakThreshold == -1)
            { 
				meltPeakCountAlgorithm.CalculateAutoPeakThreshold(exper);
			}
			meltPeakCountAlgorithm.Execute(exper);

			context.Logger.Info("Melt Analysis end.");
		}


		protected virtual MeltAnalyzeAlgorithmContext CreateAnalyzeAlgorithmContext(Experiment exper)
		{
			MeltAnalyzeAlgorithmContext context = new MeltAnalyzeAlgorithmContext(exper);
			context.CalibrateFlrData();
			return context;
		}

		protected virtual void AnalyzeCurrentTarget(IMeltAnalyzeAlgorithmContext context, double target_temp)
		{
			context.Logger.Info("MeltAnalysisAlgorithm execute.");

			context.CurrentTarget.MeltResult = new MeltAssayResult(context.CurrentTarget.Assay.Detector.Name, context.CurrentTarget.ChannelIndex);

			MeltAnalysisAlgorithmForTarget algorithm = new MeltAnalysisAlgorithmForTarget();
            algorithm.Execute(context.CurrentTarget, target_temp);
		}
	}
}
