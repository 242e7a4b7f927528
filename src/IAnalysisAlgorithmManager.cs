/*
 * Exposes the Ct algorithm infos, selects an algorithm by AnalysisReason, and registers Ct
 * algorithms through factories that receive their info; the internal extension also looks up a Ct
 * algorithm by name.
 */
using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public interface IAnalysisAlgorithmManager
    {
        CtAnalysisAlgInfo[] GetCtAlgorithmInfos();

        IAnalysisAlgorithm GetAlgorithm(AnalysisReason reason);

        void RegistryCtAlgorithm(CtAnalysisAlgInfo algInfo, Func<CtAnalysisAlgInfo,IAnalysisAlgorithm> algorithmProvider);
    }

    interface IAnalysisAlgorithmManagerEx : IAnalysisAlgorithmManager
    {
        IAnalysisAlgorithm GetCtAlgorithm(string algorithmName);
    }
}
