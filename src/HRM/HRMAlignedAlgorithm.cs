using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms.HRM;

namespace PellaRa.LineGene.Algorithms.HRM
{
    /// <summary>
    /// HRM feature algorithm: vertical alignment
    /// </summary>
    internal class HRMAlignedAlgorithm
    {
        /// <summary>
        /// Vertical Alignment Method
        /// </summary>
        /// <param name="melt"></param>
        /// <param name="exper"></param>
        /// <returns></returns>
        public HRMWcResult CalculateAlignedData(MeltWcResult melt, Experiment exper)
        {
            double validPreSample;  //PreMelt Sample
            double validPostSample; //PostMelt Sample
            int validPreIndex, validPostIndex;

            Assay assay = exper.GetAssay(melt.WellIndex, melt.ChannelIndex);
            HRMWcResult align = new HRMWcResult(melt.WellIndex, assay.Detector.Name, melt.ChannelIndex);
            HRMAssayAnalysisSetting has = exper.Analysis.Setting.HRMSetting.HRMAssaySettings.First(set => set.Assay == assay);

            double[] fluore = melt.Intensities;
            int length = fluore.Length;
            // Temperature step between samples, assuming points are evenly spaced from StartTemp
            // to EndTemp. For example 65 to 95 over 301 points gives 0.1 degree per point.
            double grapTemp = (melt.EndTemp - melt.StartTemp) / (length - 1);

            // Find the effective starting point of the Premelt region

            int PreIndex = 0;
            // Index of the first sample at or above PreMeltStart. First() throws when no sample
            // reaches PreMeltStart.
            PreIndex = fluore.Select((x, index) => (melt.StartTemp + grapTemp * index) >= has.PreMeltStart ? index : -1).Where(x => x >= 0).First();

            // If the point is less than 5, select the first point
            // If not less than 5, select the Premelt starting point to move left by 5 dots as the effective starting point of Premelt
            if (PreIndex < 5)
            {
                validPreSample = fluore.First();
                validPreIndex = 0;
            }
            else
            {
                validPreSample = fluore[PreIndex - 5];
                validPreIndex = PreIndex - 5;
            }

            // Find the effective end points of the Postmelt region
            int PostIndex = 0;

            // Index of the last sample at or below PostMeltStop. Last() throws when every sample
            // lies above PostMeltStop.
            PostIndex = fluore.Select((x, index) => (melt.StartTemp + grapTemp * index) <= has.PostMeltStop ? index : -1).Where(x => x >= 0).Last();

            // If moving 5 points to the right reaches the end of the data, select the data end point
            // Otherwise, move the Postmelt end point 5 points to the right as the effective end point of Postmelt
            if (PostIndex + 5 >= fluore.Length)
            {
                validPostSample = fluore.Last();
                // This index is one past the last sample. The inclusive filter below still stops
                // at the array end.
                validPostIndex = fluore.Length;
            }
            else
            {
                validPostSample = fluore[PostIndex + 5];
                validPostIndex = PostIndex + 5;
            }

            // Samples from validPreIndex to validPostIndex inclusive, kept in their original
            // order.
            var windowSamples = fluore.Where((flu, index) => index >= validPreIndex && index <= validPostIndex).ToArray();

            // Perform vertical alignment operations
            if ((validPreSample - validPostSample) != 0)
            {
                // Maps the pre-melt anchor to 100 and the post-melt anchor to 0. For example, with
                // pre 800 and post 200, a value of 500 maps to 50.
                align.AlignedData = windowSamples.Select(flu => (flu - validPostSample) / (validPreSample - validPostSample) * 100).ToArray();
            }
            else
            {
                // When both anchors are equal the division would be by zero, so the raw samples
                // pass through unscaled.
                align.AlignedData = windowSamples;
            }

            // Remove the data outside the PreMelt region and the PostMelt region
            Func<double[]> calTempWithSample = () =>
            {
                // Uses the same index window as the samples, so TempData and AlignedData line up
                // point for point. Dropping temperatures with the -1 marker works only when all
                // temperatures in the window are non-negative.
                return fluore.Select((flu, index) => index < validPreIndex || index > validPostIndex ? -1 : melt.StartTemp + grapTemp * index).Where(temp => temp >= 0).ToArray();
            };

            align.TempData = calTempWithSample();

            // Clamp the vertical alignment result to the range 0 to 100
            for (int i = 0; i < (align.AlignedData.Count() - 1); i++)
            {
                if (align.AlignedData[i] > 100)
                {
                    align.AlignedData[i] = 100;
                }

                if (align.AlignedData[i] < 0)
                {
                    align.AlignedData[i] = 0;
                }
            }

            return align;
        }
    }
}
