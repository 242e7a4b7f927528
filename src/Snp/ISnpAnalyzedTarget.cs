/*
 * Pairs an SNP detector analysis setting with the SnpResult it produces.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Snp
{
    public interface ISnpAnalyzedTarget
    {
        SnpDetectorAnalysisSetting SnpSetting { get; }

        SnpResult SnpResult { get; }
    }
}
