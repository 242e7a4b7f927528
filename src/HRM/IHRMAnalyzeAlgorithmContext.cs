/*
 * Internal context interface that gives code in the HRM namespace access to a logger.
 */
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Algorithms.HRM
{
    interface IHRMAnalyzeAlgorithmContext
    {
        ILogger Logger { get; }
    }
}
