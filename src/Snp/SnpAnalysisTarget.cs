/*
 * Builds the per-well input for SNP calling of one detector. Each well with a task bound to that
 * exact detector object gets a result holding either its X and Y intensities at the configured
 * cycle or its X and Y Ct values. KeepManualCallsWhenNeed later copies manual calls from the
 * experiment's existing results onto these new ones.
 */
using PellaRa.LineGene.Models;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Snp
{
    internal class SnpAnalysisTarget : ISnpAnalyzedTarget
    {
        private readonly Experiment Exper;
        public Detector Detector { get; private set; }
        public SnpDetectorAnalysisSetting SnpSetting { get; private set; }
        public SnpResult SnpResult { get; private set; }

        public SnpAnalysisTarget(Experiment exper, Detector detector)
		{
            this.Exper = exper;
			this.Detector = detector;
			this.SnpSetting = exper.Analysis.Setting.SnpSetting.FindSetting(detector.Name);
			this.SnpResult = new SnpResult();

            // Dye channels are 1-based, and the first two assays supply the X and Y axes, so the
            // detector needs at least two assays.
            int xAxisChannel = detector.Assays[0].Dye.Channel - 1;
            int yAxisChannel = detector.Assays[1].Dye.Channel - 1;
            int cycle = SnpSetting.CycleIndex;

            foreach (var well in exper.Plate.Wells)
            {
                if(well.Tasks.Any(x => object.ReferenceEquals(x.Detector, detector)) == false)
                {
                    continue;
                }

                var wdResult = new SnpWdResult(detector.Name, well.WellIndex);
                if (SnpSetting.DataKind == SnpAnalysisDataKind.Fluorescence)
                {
                    var ftX = exper.Analysis.CtData.GetIntensities(xAxisChannel, well.WellIndex)[cycle];
                    // Intensities below 1 are raised to 1, which keeps the later Y/X ratio
                    // positive and finite.
                    if (ftX < 1) ftX = 1;
                    var ftY = exper.Analysis.CtData.GetIntensities(yAxisChannel, well.WellIndex)[cycle];
                    if (ftY < 1) ftY = 1;
                    wdResult.Data = new double[] { ftX, ftY };

                }
                else if (SnpSetting.DataKind == SnpAnalysisDataKind.Ct)
                {
                    var wcResultX = exper.Analysis.Result.GetWcResult(well.WellIndex, xAxisChannel);
                    var wcResultY = exper.Analysis.Result.GetWcResult(well.WellIndex, yAxisChannel);
                    var ctX = wcResultX.Ct;
                    var ctY = wcResultY.Ct;
                    wdResult.Data = new double[] { ctX, ctY };
                }
                this.SnpResult.WdResults.Add(wdResult);
            }
		}

		public void KeepManualCallsWhenNeed()
		{
			if (!this.SnpSetting.IsKeepManualCalls)
				return;

			var items = this.Exper.Analysis.Result.SnpResult.WdResults;
			foreach (var newResult in this.SnpResult.WdResults)
			{
				// Old and new results are matched by detector name and well index.
				var oldResult = items.FirstOrDefault(x => x.DetectorName == newResult.DetectorName && x.WellIndex == newResult.WellIndex);
				if (oldResult != null && oldResult.IsManual)
				{
					newResult.IsManual = true;
					newResult.Genotype = oldResult.Genotype;
                }
			}
		}
	}
}
