/*
 * Analyzes one assay's melt data well by well. It stores lightly smoothed fluorescence as the
 * well's intensities and derives a melting curve from a more heavily smoothed copy. It then
 * detects and filters peaks on the normalized curve and turns them into derivative data and peak
 * records. Whether the assay's melt setting is used decides which model builds that output. Each
 * well result is appended to the target's MeltResult, which must already exist.
 */
using PellaRa.LineGene.Models;
using PellaRaInterface;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Melt
{
	public class MeltAnalysisAlgorithmForTarget
	{
        public void Execute(IMeltAnalyzedTarget target, double target_temp)
        {
            //-- peak detect params
            GaussPeakProperty peakPorperty = new GaussPeakProperty();

            foreach (AnalyzedWell well in target.Wells)
            {
                byte channelIndex = target.ChannelIndex;
                // Temperatures and fluorescence are taken for the target's channel only; MeltData
                // must hold at least one point because the first and last temperatures are
                // indexed.
                double[] tempreature = target.MeltData.Select(x => x.ChannelTemp[channelIndex]).ToArray();
                double[] fluorecence = target.MeltData.Select(x => x.Intensities[channelIndex][well.WellIndex]).ToArray();
                fluorecence = PellaRaAlg.SuperSmoothAlg(fluorecence, 3);
                var wellMeltResult = new MeltWcResult(channelIndex, well.WellIndex)
                {
                    Intensities = fluorecence.ToArray(),
                    StartTemp = tempreature[0],
                    EndTemp = tempreature[tempreature.Length-1],
                };

                // The raw values are read again, so the second smoothing, with parameter 10,
                // starts from unsmoothed data rather than from the series stored above.
                fluorecence = target.MeltData.Select(x => x.Intensities[channelIndex][well.WellIndex]).ToArray();
                fluorecence = PellaRaAlg.SuperSmoothAlg(fluorecence, 10);
                double[] new_temp, new_fluo;
                PellaRaAlg.Melting(tempreature, fluorecence, out new_temp, out new_fluo);
                double[] OriginalDer = PellaRaAlg.SuperSmoothAlg(new_fluo, 15);
                new_fluo = PellaRaAlg.MeltingNormalization(new_fluo);// normalize

                // One GaussPeakProperty instance is shared across the loop, so these settings are
                // reassigned with the same values for every well.
                peakPorperty.MinPeakHeight = 0.01;
                peakPorperty.MaxPeakWidth = 10;
                peakPorperty.MinPeakWidth = 2;
                peakPorperty.MinDistanceBetweenPeak = 3;
                peakPorperty.PeakQuality = 0.97;
                MultiGaussFitting PeakDet = new MultiGaussFitting(new_temp, new_fluo, peakPorperty);
                MultiGaussFitting.LocalMaxValueIdOrigin(new_temp, OriginalDer);
                GaussCoeff coeffs = MultiGaussFitting.CoeffFilter(PeakDet.LocalMaxValueId(), peakPorperty);//find peaks and filter

                //-- analyze
                if (target.MeltSetting.AssaySettings.Find(target.Assay, target.ExperimentType).Used == true)
                {
                    // With the setting used, the derivative comes from MultiGauss on the filtered
                    // coefficients, and each peak's height is its amplitude A at temperature Mu.
                    var derivativeData = PeakDet.MultiGauss(coeffs);  //the derivitive of melting curve
                    wellMeltResult.Derivatives = derivativeData;

                    //-- fill MeltWcResult
                    wellMeltResult.Peaks = new MeltPeakInfo[coeffs.Mu.Count];
                    for (int i = 0; i < coeffs.Mu.Count; i++)
                    {
                        wellMeltResult.Peaks[i] = new MeltPeakInfo
                        {
                            Temp = coeffs.Mu[i],
                            Derivative = coeffs.A[i],
                        };
                    }
                }
                else
                {
                    // Every field is assigned so the struct is definitely assigned before being
                    // passed by ref; MeltingStimulate may change it, and the updated values then
                    // drive MeltingStimPeak.
                    SigmoidCoeffParam sigmoidParams;
                    sigmoidParams.N = 1;
                    sigmoidParams.Cm = 1;
                    sigmoidParams.beta = 3;
                    var derivativeData = PeakDet.MeltingStimulate(coeffs, ref sigmoidParams);  //the derivitive of melting curve
					var peakData = PeakDet.MeltingStimPeak(coeffs, sigmoidParams);
                    wellMeltResult.Derivatives = derivativeData;
                    //-- fill MeltWcResult
                    wellMeltResult.Peaks = new MeltPeakInfo[coeffs.Mu.Count];
                    for (int i = 0; i < coeffs.Mu.Count; i++)
                    {
                        wellMeltResult.Peaks[i] = new MeltPeakInfo
                        {
					        Temp = coeffs.Mu[i],
					        Derivative = peakData[i],
				        };
                    }
                }

                target.MeltResult.WcResults.Add(wellMeltResult);
            }


        }
	}
}
