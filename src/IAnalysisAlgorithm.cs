/*
 * Contract for an analysis step that operates on a whole experiment and returns nothing.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public interface IAnalysisAlgorithm
    {
        void Execute(Experiment exper);
    }
}
