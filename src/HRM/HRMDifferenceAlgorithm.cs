/*
 * Subtracts the reference well's aligned curve, point by point, from every aligned curve in the
 * same HRM assay result. The reference well index comes from the HRM settings.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.HRM;

namespace PellaRa.LineGene.Algorithms.HRM
{
    /// <summary>
    /// Difference algorithm
    /// </summary>
    class HRMDifferenceAlgorithm
    {
        /// <summary>
        /// Calculate the difference data
        /// </summary>
        /// <param name="exper"></param>
        public void CalculateDifferenceData(Experiment exper)
        {
            short standardWellIndex = exper.Analysis.Setting.HRMSetting.ReferenceWellIndex;

            foreach (var hrmResult in exper.Analysis.Result.HRMResult.AssayResults)
            {
                // This is a deferred query, so it runs again on each Count() and First() call in
                // the loop below. If several results match the reference well, the first one is
                // used.
                IEnumerable<double[]> standardAlignedData = hrmResult.HRMWcResults.Where(wcResult => wcResult.WellIndex == standardWellIndex).Select(wcResult => wcResult.AlignedData);
                foreach (var assayResultItem in hrmResult.HRMWcResults)
                {
                    assayResultItem.DifferenceData = new double[assayResultItem.AlignedData.Count()];
                    // The loop stops one point before the end, so the last entry of DifferenceData
                    // stays 0.
                    for (int i = 0; i < (assayResultItem.AlignedData.Count() - 1); i++)
                    {
                        if (standardAlignedData.Count() > 0)
                        {
                            assayResultItem.DifferenceData[i] = assayResultItem.AlignedData[i] - standardAlignedData.First()[i];
                        }
                        //Look for reference wells, if reference wells do not exist, alignment data directly
                        else
                        {
                            // With no reference curve, an aligned value of 42 gives a difference
                            // of 42.
                            assayResultItem.DifferenceData[i] = assayResultItem.AlignedData[i] - 0;
                        }
                    }
                }
            }
        }

    }
}
