/*
 * Exposes the melt target currently being processed and a logger to melt-analysis code.
 */
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Algorithms.Melt
{
    public interface IMeltAnalyzeAlgorithmContext
    {
        IMeltAnalyzedTarget CurrentTarget { get; }

        ILogger Logger { get; }
    }
}
