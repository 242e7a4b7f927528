/*
 * SNP analysis causes with explicit values; 1 is unused, and 2 and 3 match AnalysisReason's SNP
 * members.
 */
namespace PellaRa.LineGene.Algorithms.Snp
{
    public enum SnpAnalysisReason
    {
        None = 0,

        CycleChanged = 2,

        SnpSettingChanged = 3,
    }
}
