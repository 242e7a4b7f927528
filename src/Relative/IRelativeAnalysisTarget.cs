/*
 * Groups the GoiAssay with its HkgAssays, the samples to analyze, the Rq setting and the RqResult
 * output.
 */
using PellaRa.LineGene.Models;
using System.Collections.Generic;

namespace PellaRa.LineGene.Algorithms.Relative
{
    public interface IRelativeAnalysisTarget
    {
        Assay GoiAssay { get; }

        IEnumerable<Assay> HkgAssays { get; }

        IEnumerable<RelativeAnaysisSample> AnaysisSamples { get; }

        RqAnalysisSetting RqSetting { get; }

        RqResult RqResult { get; }
    }
}
