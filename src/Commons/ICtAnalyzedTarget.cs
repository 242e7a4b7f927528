/*
 * Describes one assay on one channel for Ct analysis: its settable Ct setting, quantification
 * intensities keyed by integer, standard-curve setting and result, wells, logger, per-well S-curve
 * results and algorithm name. StandardCurveCalcAlg writes its outputs into StdCurveResult in
 * place.
 */
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public interface ICtAnalyzedTarget
    {
        Assay Assay { get; }

        byte ChannelIndex { get; }

        CtAssayAnalysisSetting CtSetting { get; set; }

        Dictionary<int, double[]>  QuanIntensities { get; }

        StandardCurveSetting StdCurveSetting { get; }

        StandardCurveResult StdCurveResult { get; }

        Collection<AnalyzedWell> Wells { get; }

        ILogger Logger { get; }

        Dictionary<AnalyzedWell, Alg01.SCurveFittingResult> SCurveResults { get; }

        string AlgorithmName { get; }
    }
}
