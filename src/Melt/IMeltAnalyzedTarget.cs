/*
 * Describes one assay on one channel for melt analysis: its wells, experiment type and logger,
 * plus the settable melt data, melt setting and melt result.
 */
using PellaRa.LineGene.Models;
using System.Collections.ObjectModel;

namespace PellaRa.LineGene.Algorithms.Melt
{
    public interface IMeltAnalyzedTarget
    {
        byte ChannelIndex { get; }

        Assay Assay { get; }

        Collection<AnalyzedWell> Wells { get; }

        RawFlrData[] MeltData { get; set; }

        MeltAnalysisSetting MeltSetting { get; set; }

        MeltAssayResult MeltResult { get; set; }

        ExperimentType ExperimentType { get; }

        PellaRa.LineGene.Commons.Log.ILogger Logger { get; }
    }
}
