/*
 * Identifies the cause of an analysis, which the manager's GetAlgorithm uses to pick an algorithm;
 * the values are explicit, and 1 is unused.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public enum AnalysisReason
    {
        None = 0,

        SnpCycleChanged = 2,

        SnpSettingChanged = 3,

        MeltThresholdChanged = 4,

        PrePostMeltRegionChanged = 5,
    }
}
