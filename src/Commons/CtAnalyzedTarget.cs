/*
 * Holds one assay's Ct-analysis state: the analyzed wells, intensities keyed by int, the standard
 * curve result and setting, plus a logger and S-curve fits that are assigned later.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public class CtAnalyzedTarget : ICtAnalyzedTarget
    {
        //算法库运行日志接口
        public ILogger Logger { get; set; }
        /// <summary>
        /// 每一个孔的S型曲线信息
        /// </summary>
        public Dictionary<AnalyzedWell, Alg01.SCurveFittingResult> SCurveResults { get; set; }

        /// <summary>
        /// Collections and the StandardCurveResult start empty, so callers can add wells and
        /// intensities without null checks. Logger, CtSetting and SCurveResults stay null until
        /// they are set.
        /// </summary>
        public CtAnalyzedTarget(Assay assay, string algorithmName, StandardCurveSetting stdCurveSetting)
        {
            Assay = assay;
            AlgorithmName = algorithmName;
            QuanIntensities = new Dictionary<int, double[]>();
            Wells = new Collection<AnalyzedWell>();
            StdCurveResult = new StandardCurveResult(assay);
            StdCurveSetting = stdCurveSetting;
        }

        public string AlgorithmName { get; private set; }
        public Assay Assay { get; private set; }
        public Detector Detector
        {
            get
            {
                if (Assay == null)
                {
                    return null;
                }
                return Assay.Detector;
            }
        }
        /// <summary>
        /// Unlike Detector, which returns null when there is no assay, this reads Assay directly
        /// and throws NullReferenceException when Assay is null.
        /// </summary>
        public byte ChannelIndex
        {
            get
            {
                return Assay.ChannelIndex;
            }
        }

        public Collection<AnalyzedWell> Wells { get; private set; }
        public CtAssayAnalysisSetting CtSetting { get; set; }

        public Dictionary<int, double[]> QuanIntensities { get; private set; }

        public StandardCurveResult StdCurveResult { get; private set; }

        public StandardCurveSetting StdCurveSetting { get; private set; }
    }
}
