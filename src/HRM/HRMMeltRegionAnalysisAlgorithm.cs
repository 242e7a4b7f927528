using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.HRM;

namespace PellaRa.LineGene.Algorithms.HRM
{
    /// <summary>
    /// Melting analysis area algorithm
    /// </summary>
    internal class HRMMeltRegionAnalysisAlgorithm
    {
        /// <summary>
        /// Differentiated constant parameters, adjusting the data, reduced by a factor of 5,000
        /// </summary>
        private const int DVISION_CONST = 5000;

        /// <summary>
        /// Number of consecutive points compared from the peak outwards
        /// </summary>
        private const int CHANGE_COUNT_CONST = 7;

        /// <summary>
        /// Round to three decimal places
        /// </summary>
        private const int ROUND_COUNT = 3;

        /// <summary>
        /// Start fine-tuning
        /// </summary>
        private const int REGION_ADJUST_START = -5;

        /// <summary>
        /// End fine-tuning
        /// </summary>
        private const int REGION_ADJUST_END = 5;

        /// <summary>
        /// Zeroed regions mark that detection failed. They also make CheckRegion fall back to the
        /// default layout whenever startTemp is above 0.
        /// </summary>
        private static void InitRegion(HRMAssayAnalysisSetting has)
        {
            has.PreMeltStart = 0;
            has.PreMeltStop = 0;
            has.PostMeltStart = 0;
            has.PostMeltStop = 0;
        }

        /// <summary>
        /// Analysis area of the melting curve judgment
        /// The melting zone is divided into two areas,
        /// the Premelt zone before the low temperature melting peak
        /// and the PostMelt zone after the high temperature melting peak.
        /// Each zone is placed 5 points to either side of the detected boundary
        /// </summary>
        /// <param name="has">HRM assay analysis setting</param>
        /// <param name="exper">experiment</param>
        public static void MeltRegionAnalysis(HRMAssayAnalysisSetting has, Experiment exper)
        {
            // Find the "melt curve analysis" stage, find this stage of the fluorescence data, extract the temperature
            int meltStageIndex = -1;
            List<RawFlrData> meltRawData;

            //Find the most recent fluorescent data from temperature data
            RunStage meltStage = exper.Run_Program.Stages.Where(stage => stage.StageType == RunStageType.Melting).FirstOrDefault();
            if (meltStage != null)
            {
                meltStageIndex = exper.Run_Program.Stages.IndexOf(meltStage);
                // Stage index of the melt step. Raw data records are matched by this index.
                if (meltStageIndex < 0)
                {
                    InitRegion(has);
                    return;
                }

                //Fluorescence data
                var rawFlrMeltData = exper.RawData.Where(rawFlrData => rawFlrData.StageIndex == meltStageIndex);
                meltRawData = rawFlrMeltData.ToList();
            }
            else
            {
                InitRegion(has);
                return;
            }

            //Judge whether to get the temperature
            if ((meltRawData.Count() <= 0) ||
                (meltRawData.ElementAt(0).Intensities.Count() <= 0) ||
                (meltRawData.ElementAt(0).Intensities[0].Count() <= 0))
            {
                InitRegion(has);
                return;
            }

            var meltResult = exper.Analysis.Result.MeltResult;

            List<double> leftMeltTemp = new List<double>();
            List<double> rightMeltTemp = new List<double>();

            // Find the peak melting temperature of the left and right sides from the temperature dissolving the curve
            for (int j = 0; j < meltResult.AssayResults.Count; ++j)
            {
                if ((has.ChannelIndex == meltResult.AssayResults[j].ChannelIndex) && (has.DetectorName == meltResult.AssayResults[j].DetectorName))
                {
                    for (int i = 0; i < meltResult.AssayResults[j].WcResults.Count; ++i)
                    {
                        double leftPeakTemp;
                        double rightPeakTemp;

                        if (meltResult.AssayResults[j].WcResults[i].ValidPeakCount == 1)
                        {
                            leftPeakTemp = meltResult.AssayResults[j].WcResults[i].Peaks[0].Temp;
                            rightPeakTemp = meltResult.AssayResults[j].WcResults[i].Peaks[0].Temp;
                        }
                        else
                        {
                            // Only the first ValidPeakCount peaks count. The lowest becomes the
                            // left peak and the highest the right peak.
                            double[] tempResult = new double[meltResult.AssayResults[j].WcResults[i].ValidPeakCount];
                            for (int k = 0; k < meltResult.AssayResults[j].WcResults[i].ValidPeakCount; ++k)
                            {
                                tempResult[k] = meltResult.AssayResults[j].WcResults[i].Peaks[k].Temp;
                            }

                            if (tempResult.Count() != 0)
                            {
                                leftPeakTemp = tempResult.Min();
                                rightPeakTemp = tempResult.Max();
                            }
                            else
                            {
                                leftPeakTemp = 0;
                                rightPeakTemp = 0;
                            }
                        }

                        //Take the maximum derivative, scale it down by DVISION_CONST, then up by tens until it is at least 1
                        double resDerivative = meltResult.AssayResults[j].WcResults[i].Derivatives.Max() / DVISION_CONST;

                        while (resDerivative < 1)
                        {
                            if (resDerivative < 0.00000001)
                            {
                                resDerivative = 1;
                            }
                            else
                            {
                                resDerivative *= 10;
                            }
                        }

                        // The right-side search uses half the threshold, so it is stricter than
                        // the left-side search.
                        double constParam = resDerivative / 2;

                        // Both searches run only when a left peak exists. A well with no valid
                        // peaks contributes no boundaries.
                        if (leftPeakTemp != 0)
                        {
                            //Find the left peak continous point
                            for (int m = 0; m < meltRawData.Count() - 1; ++m)
                            {
                                // The search locates the raw-data interval holding the peak. The
                                // raw data index is assumed to match the derivative index.
                                if ((leftPeakTemp >= meltRawData[m].Temp) && (leftPeakTemp <= meltRawData[m + 1].Temp))
                                {
                                    //Start from the peak temperature and compare the previous 7 points
                                    int count = 0;
                                    // Walks toward lower temperatures. The boundary is the point
                                    // where 7 differences in a row have stayed below the
                                    // threshold.
                                    for (int leftIndex = m; leftIndex > 0; --leftIndex)
                                    {
                                        if ((meltResult.AssayResults[j].WcResults[i].Derivatives[leftIndex] - meltResult.AssayResults[j].WcResults[i].Derivatives[leftIndex - 1]) < resDerivative)
                                        {
                                            count += 1;
                                            if (count >= CHANGE_COUNT_CONST)
                                            {
                                                leftMeltTemp.Add(meltRawData[leftIndex].Temp);
                                                break;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            count = 0;
                                        }
                                    }
                                }

                                if ((rightPeakTemp >= meltRawData[m].Temp) && (rightPeakTemp <= meltRawData[m + 1].Temp))
                                {
                                    //Compare the subsequent 7 points starting from the peak temperature
                                    int count = 0;
                                    // Stops 7 points short of the end, so rightIndex + 1 stays
                                    // inside the raw data count.
                                    for (int rightIndex = m; rightIndex < (meltRawData.Count() - CHANGE_COUNT_CONST); ++rightIndex)
                                    {
                                        if ((meltResult.AssayResults[j].WcResults[i].Derivatives[rightIndex] - meltResult.AssayResults[j].WcResults[i].Derivatives[rightIndex + 1]) < constParam)
                                        {
                                            count += 1;
                                            if (count >= CHANGE_COUNT_CONST)
                                            {
                                                rightMeltTemp.Add(meltRawData[rightIndex].Temp);
                                                break;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            count = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Fallback boundaries used when no well produced a boundary point.
            double LeftPeakTemp = 65; // Peak analysis Premelt analysis zone
            double RightPeakTemp = 100;  // Peak analyzing PostMelt analysis zone

            if (leftMeltTemp.Count() > 0)
            {
                // The widest boundaries win: the lowest left boundary and the highest right
                // boundary across all wells.
                LeftPeakTemp = leftMeltTemp.Min(); //Left peak
            }

            if (rightMeltTemp.Count() > 0)
            {
                RightPeakTemp = rightMeltTemp.Max(); //Right peak
            }

            // Round the data to three decimal places
            int leftMax = 0;
            // When no interval contains a boundary, the defaults are the first and last raw
            // points.
            int rightMax = meltRawData.Count() - 1;

            //Search for the appropriate subscript based on the analysis criteria
            IEnumerable<RawFlrData> lefts = meltRawData.Where((raw, index) =>
            {
                if (index + 1 >= meltRawData.Count())
                {
                    return false;
                }
                return meltRawData[index].Temp <= LeftPeakTemp && meltRawData[index + 1].Temp >= LeftPeakTemp;
            });

            IEnumerable<RawFlrData> rights = meltRawData.Where((raw, index) =>
            {
                if (index + 1 >= meltRawData.Count())
                {
                    return false;
                }
                return meltRawData[index].Temp <= RightPeakTemp && meltRawData[index + 1].Temp >= RightPeakTemp;
            });

            //Look for eligible leftside
            if (lefts.Count() > 0)
            {
                leftMax = meltRawData.IndexOf(lefts.FirstOrDefault());
            }
            //Look for eligible rightside
            if (rights.Count() > 0)
            {
                rightMax = meltRawData.IndexOf(rights.FirstOrDefault());
            }
            // A boundary closer than five points to either end is moved in, so that the region
            // around it fits inside the raw data.
            leftMax = Math.Max(leftMax, -REGION_ADJUST_START);
            rightMax = Math.Min(rightMax, meltRawData.Count() - 1 + REGION_ADJUST_START);
            //start
            if ((leftMax >= 0 && (leftMax + REGION_ADJUST_START) >= 0) && ((leftMax + REGION_ADJUST_END) <= meltRawData.Count() - 1))
            {
                has.PreMeltStart = Math.Round(meltRawData[leftMax + REGION_ADJUST_START].Temp, ROUND_COUNT);
                has.PreMeltStop = Math.Round(meltRawData[leftMax + REGION_ADJUST_END].Temp, ROUND_COUNT);
            }
            //stop
            if (rightMax >= 0 && (rightMax - REGION_ADJUST_END) >= 0 && ((rightMax - REGION_ADJUST_START) <= meltRawData.Count() - 1))
            {
                has.PostMeltStart = Math.Round(meltRawData[rightMax - REGION_ADJUST_END].Temp, ROUND_COUNT);
                has.PostMeltStop = Math.Round(meltRawData[rightMax - REGION_ADJUST_START].Temp, ROUND_COUNT);
            }

            // Overlapping or inverted regions are discarded. CheckRegion then replaces them with
            // defaults.
            if (has.PreMeltStop >= has.PostMeltStart)
            {
                InitRegion(has);
            }

            CheckRegion(has, exper);
        }

        //Check the area, if validated
        public static void CheckRegion(HRMAssayAnalysisSetting has, Experiment exper)
        {
            //Checked whether the area is displayed
            var res = exper.Analysis.Result.MeltResult;
            if ((res != null) && (res.AssayResults.Count > 0))
            {

                // The span is taken from the first well of the first assay, so all wells are
                // assumed to share it.
                double startTemp = res.AssayResults[0].WcResults[0].StartTemp;
                double endTemp = res.AssayResults[0].WcResults[0].EndTemp;

                if ((has.PreMeltStart < startTemp) || (has.PostMeltStop > endTemp))
                {
                    //Check whether the area is displayed. If not, a new deployment is made
                    //Set the data within a reasonable range
                    double tempStep = (endTemp - startTemp) / 15;
                   
         
                    has.PreMeltStart = startTemp + tempStep * 3;
                    has.PreMeltStop = startTemp + tempStep * 4;

                    has.PostMeltStart = startTemp + tempStep * 11;
                    has.PostMeltStop = startTemp + tempStep * 12;
                }
            }
        }
    }
}
