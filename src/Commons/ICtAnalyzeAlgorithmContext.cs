/*
 * Declares a quantification, melt or combined selector, and the context interface that exposes the
 * current Ct target, the experiment, its calibration, a logger and the S-curve fit results keyed
 * by analyzed well.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System.Collections.Generic;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public enum CalibrationDataType
    {
        Quan,

        Melt,

        All
    }

    public interface ICtAnalyzeAlgorithmContext
    {
        ICtAnalyzedTarget CurrentTarget { get; }

        Experiment Exper { get; }

        Calibration Calibration { get; }

        ILogger Logger { get; }

        Dictionary<AnalyzedWell, Alg01.SCurveFittingResult> SCurveResults { get; }
    }
}
