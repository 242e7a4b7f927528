using PellaRa.LineGene.Models;
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms.HRM;

namespace PellaRa.LineGene.Algorithms.HRM
{
    /// <summary>
    /// Genotype result algorithm
    /// </summary>
    class HRMGeneTypeResultAlgotithm
    {
        /// <summary>
        /// A well gets a genotype only when its best correlation is strictly above this value.
        /// </summary>
        public static readonly double corref_thredhold = 0.97;

        /// <summary>
        /// Calculate Genotype Result
        /// </summary>
        /// <param name="exper"></param>
        public void CalculateGeneTypeResult(Experiment exper)
        {
            // The task types and genotypes pair up by position. Index j selects both the template
            // and the genotype assigned from it.
            AssayTaskType[] tasktype = new AssayTaskType[] { AssayTaskType.HOMO_WT, AssayTaskType.HOMO_MUT, AssayTaskType.HETE };
            SnpGenotype[] gene = new SnpGenotype[] { SnpGenotype.HOMO_WT, SnpGenotype.HOMO_MUT, SnpGenotype.HETE };
            foreach (var assayResult in exper.Analysis.Result.HRMResult.AssayResults)
            {
                foreach (var wcResult in assayResult.HRMWcResults)
                {
                    var assayTask = exper.Plate.Wells[wcResult.WellIndex].FindAssayTasks(x => x.ChannelIndex == wcResult.ChannelIndex).FirstOrDefault();
                    //Sample length
                    var samplesLength = wcResult.AlignedData.Count();
                    wcResult.Genotype = SnpGenotype.NONE;

                    // Templates are sized to this well, so corrcoef compares equal-length arrays.
                    // Their last element is never filled and stays 0.
                    double[][] templates = { new double[samplesLength], new double[samplesLength], new double[samplesLength] };

                    //Search for well information of several sample classifications so that the templates can be formed
                    for (int j = 0; j < tasktype.Count(); ++j)
                    {
                        try
                        {
                            // Takes the first well on the plate whose task for this assay has the
                            // type; wells without that assay are passed over. This throws when
                            // assayTask is null, and the catch below handles it.
                            Well templateWell = exper.Plate.Wells.Where(x => x.Tasks.Count > 0 && x.Tasks.FindAssayTask(assayTask.Assay)?.TaskType == tasktype[j]).FirstOrDefault();

                            if (templateWell != null)
                            {
                                //Search for aligned data from the corresponding well
                                var templateAlignedData = assayResult.HRMWcResults.Where(stdResult => stdResult.WellIndex == templateWell.WellIndex).Select(stdResult => stdResult.AlignedData);
                                for (int i = 0; i < wcResult.AlignedData.Count() - 1; ++i)
                                {
                                    //"Standard diagram" creation
                                    if (templateAlignedData.Count() > 0)
                                    {
                                        templates[j][i] = templateAlignedData.First()[i];
                                    }
                                    //No example at all, take 1 each as the standard thing
                                    else
                                    {
                                        // A constant template has no variance, so its correlation
                                        // comes out as NaN. NaN is never greater than the
                                        // threshold, so that class can never be assigned.
                                        templates[j][i] = 1;
                                    }
                                }
                            }
                            else //The standard sample does not exist, the standard map passed on here can be constructed as needed
                            {
                                for (int i = 0; i < wcResult.AlignedData.Count() - 1; ++i)
                                {
                                    templates[j][i] = 1;
                                }
                            }
                        }
                        catch 
                        {
                            //Failed to obtain, the template is filled with ones, and the calculation does not affect the result of the sample comparison
                            for (int i = 0; i < wcResult.AlignedData.Count() - 1; ++i)
                            {
                                templates[j][i] = 1;
                            }
                        }
                    }

                    double [] corrcoefValue = new double[3];

                    //Find the correlation coefficient between sample wells and standard graphs
                    for (int j = 0; j < tasktype.Count(); ++j)
                    {
                        corrcoefValue[j] = corrcoef(wcResult.AlignedData, templates[j]);
                    }

                    //Filter the maximum result and determine whether it exceeds the threshold; if so, assign the parting result to the sample,
                    for (int i = 0; i < corrcoefValue.Count(); ++i)
                    {
                        // Ties at the maximum are resolved in favour of the later index.
                        if ((corrcoefValue[i] == corrcoefValue.Max()) && corrcoefValue[i] > corref_thredhold)
                        {
                            wcResult.Genotype = gene[i]; //Distribute genes
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the correlation coefficient between the calculated wells and standard graphs
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double corrcoef(double[] x, double[] y)
        {
            double avx = x.Average();
            double avy = y.Average();

            double up = 0;
            double downx = 0;
            double downy = 0;
            for (int i = 0; i < x.Length; ++i)
            {
                up += (x[i] - avx) * (y[i] - avy);
                downx += Math.Pow((x[i] - avx), 2);
                downy += Math.Pow((y[i] - avy), 2);
            }

            // The absolute value makes inverted curves count as matches. A zero-variance input
            // yields NaN through 0/0.
            up = Math.Abs(up);
            downx = Math.Sqrt(downx);
            downy = Math.Sqrt(downy);

            return (up / (downx * downy));
        }
    }
}
