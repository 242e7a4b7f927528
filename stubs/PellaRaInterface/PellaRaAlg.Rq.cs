// Stand-in for the instrument maker's native numeric library (PellaRaInterface): relative
// quantification members; see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;

namespace PellaRaInterface
{
    public static partial class PellaRaAlg
    {
        private static readonly double[] ConfidenceLevels = { 95, 97, 99, 99.5, 99.7, 99.9 };

        /// <summary>
        /// Normalises one sample's target gene (GOI) against its reference genes. data is
        /// [GOI count, GOI values, reference gene count, then per reference gene its count and
        /// values]; the values are Ct (Alg 1) or concentrations (Alg 2).
        /// Returns [mean, SD, SE, degrees of freedom]:
        /// Alg 1: delta Ct = GOI mean Ct - the mean of the reference genes' mean Ct; its SD and
        /// standard error are added in quadrature (a mean of k reference means has SD
        /// sqrt(sum of SD²) / k).
        /// Alg 2: normalised quantity = GOI mean concentration / geometric mean of the reference
        /// genes' mean concentrations; its SD and standard error follow from the relative errors
        /// added in quadrature.
        /// The degrees of freedom are pooled: all replicates minus the number of genes (at least 1).
        /// A gene with one replicate has SD 0.
        /// </summary>
        public static double[] CalcSdAlg(RqSetting setting, double[] data)
        {
            int pos = 0;
            var goi = ReadGroup(data, ref pos);
            int refCount = (int)data[pos++];
            var refs = new List<double[]>();
            for (int i = 0; i < refCount; i++)
            {
                refs.Add(ReadGroup(data, ref pos));
            }

            double goiMean = goi.Mean();
            double goiSd = SampleSd(goi);
            double goiSe = goiSd / Math.Sqrt(goi.Length);
            double[] refMeans = refs.Select(x => x.Mean()).ToArray();
            double[] refSds = refs.Select(SampleSd).ToArray();
            double[] refSes = refs.Select((x, i) => refSds[i] / Math.Sqrt(x.Length)).ToArray();
            double freedom = Math.Max(1, goi.Length + refs.Sum(x => x.Length) - 1 - refs.Count);

            double mean, sd, se;
            if (setting.Alg == 1)
            {
                mean = goiMean - refMeans.Average();
                sd = Math.Sqrt(goiSd * goiSd + refSds.Sum(x => x * x) / (refCount * refCount));
                se = Math.Sqrt(goiSe * goiSe + refSes.Sum(x => x * x) / (refCount * refCount));
            }
            else
            {
                mean = goiMean / refMeans.GeometricMean();
                // Relative errors of the GOI mean and of the geometric mean of the reference means.
                double goiRelSd = goiSd / goiMean;
                double goiRelSe = goiSe / goiMean;
                double refRelSd2 = refSds.Select((x, i) => Math.Pow(x / refMeans[i], 2)).Sum() / (refCount * refCount);
                double refRelSe2 = refSes.Select((x, i) => Math.Pow(x / refMeans[i], 2)).Sum() / (refCount * refCount);
                sd = mean * Math.Sqrt(goiRelSd * goiRelSd + refRelSd2);
                se = mean * Math.Sqrt(goiRelSe * goiRelSe + refRelSe2);
            }
            return new[] { mean, sd, se, freedom };
        }

        /// <summary>
        /// Relative quantity of a sample against the reference sample. sampleValues is the
        /// sample's CalcSdAlg result, referenceValue the reference sample's mean.
        /// Alg 1: DeltaDeltaCt = sample delta Ct - reference delta Ct, RQ = 2^-DeltaDeltaCt, and the
        /// error bars are 2^-(DeltaDeltaCt ± w). Alg 2: RQ = sample normalised quantity / the
        /// reference one, error bars (quantity ± w) / the reference one.
        /// w is StandardDeviations SDs (ErrBarKind 2) or the Student's t interval half-width of the
        /// chosen confidence level, t × SE (ErrBarKind 1).
        /// </summary>
        public static RqResult CalcRqAlg(RqSetting setting, double[] sampleValues, double referenceValue)
        {
            double mean = sampleValues[0];
            double sd = sampleValues[1];
            double width;
            if (setting.ErrBarKind == 2)
            {
                width = setting.StandardDeviations * sd;
            }
            else
            {
                double level = ConfidenceLevels[setting.ConfidenceLevel] / 100;
                width = StudentT.InvCDF(0, 1, sampleValues[3], 0.5 + level / 2) * sampleValues[2];
            }

            var result = new RqResult { Mean = mean, SD = sd };
            if (setting.Alg == 1)
            {
                result.DeltaDeltaCt = mean - referenceValue;
                result.RQ = Math.Pow(2, -result.DeltaDeltaCt);
                result.RqMin = Math.Pow(2, -(result.DeltaDeltaCt + width));
                result.RqMax = Math.Pow(2, -(result.DeltaDeltaCt - width));
            }
            else
            {
                result.RQ = mean / referenceValue;
                result.RqMin = (mean - width) / referenceValue;
                result.RqMax = (mean + width) / referenceValue;
            }
            return result;
        }

        private static double[] ReadGroup(double[] data, ref int pos)
        {
            int count = (int)data[pos++];
            var values = new double[count];
            Array.Copy(data, pos, values, 0, count);
            pos += count;
            return values;
        }

        private static double SampleSd(double[] values)
        {
            return values.Length > 1 ? values.StandardDeviation() : 0;
        }
    }
}
