/*
 * Pairs an analysis algorithm description with a delegate that builds the matching
 * IAnalysisAlgorithm from that description; both are set once in the constructor and stay
 * read-only after it.
 */
namespace PellaRa.LineGene.Algorithms
{
    using System;
    using PellaRa.LineGene.Algorithms.Snp;
    using PellaRa.LineGene.Models;

    public class AnalysisAlgorithmInfo
    {
        public readonly CtAnalysisAlgInfo AlgInfo;
        public readonly Func<CtAnalysisAlgInfo, IAnalysisAlgorithm> AlgorithmProvider;
        
        public AnalysisAlgorithmInfo(CtAnalysisAlgInfo algInfo, Func<CtAnalysisAlgInfo, IAnalysisAlgorithm> algorithmProvider)
        {
            this.AlgInfo = algInfo;
            this.AlgorithmProvider = algorithmProvider;
        }
    }
}
