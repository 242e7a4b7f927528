/*
 * Derives a peak threshold for each melt assay result and counts, per well, the peaks that reach
 * it.
 */
using PellaRa.LineGene.Models;
using System;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Melt
{
	class MeltPeakCountAlgorithm
	{
		public void CalculateAutoPeakThreshold(Experiment exper)
		{
			foreach (MeltAssayResult assayResult in exper.Analysis.Result.MeltResult.AssayResults)
			{
				MeltAssayAnalysisSetting analysisSetting = exper.Analysis.Setting.MeltSetting.AssaySettings.FirstOrDefault(x => x.DetectorName == assayResult.DetectorName && x.ChannelIndex == assayResult.ChannelIndex);
				if (analysisSetting != null && analysisSetting.Used && analysisSetting.MinTm > 0)
				{
					assayResult.PeakThreshold = analysisSetting.MinTm;
				}
				else
				{
					// Only the first peak of each well that has peaks is used; first-peak
					// derivatives 0.5 and 0.8 give 0.8 * 0.2 = 0.16, and the threshold is 0 when
					// no well has a peak.
					var peaks = assayResult.WcResults.Where(x => x.Peaks != null && x.Peaks.Length > 0).Select(x => x.Peaks[0]).ToArray();
                    if (peaks.Length>0)
					{
						var maxvalue = peaks.Max(x => x.Derivative);
						assayResult.PeakThreshold = maxvalue * 0.2;
					}
					else
					{
						assayResult.PeakThreshold = 0;
					}
				}
			}
		}
        /// <summary>
        /// Uses each assay's current PeakThreshold as it stands; with a threshold of 0, every peak
        /// with a non-negative derivative counts.
        /// </summary>
        public void Execute(Experiment exper)
		{
			foreach (MeltAssayResult assayResult in exper.Analysis.Result.MeltResult.AssayResults)
			{
				foreach (MeltWcResult wcResult in assayResult.WcResults)
				{
					// Counts the peaks at or above the assay's threshold. A null Peaks array
					// throws here.
					wcResult.ValidPeakCount = (byte)wcResult.Peaks.Count(x => x.Derivative >= assayResult.PeakThreshold);
				}
			}
		}
   
	}
}
