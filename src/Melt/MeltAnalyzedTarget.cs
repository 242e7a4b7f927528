/*
 * Carries what is needed to analyze one assay. The assay and experiment type are fixed at
 * construction, the well collection starts empty for the context to fill, and settings, melt data
 * and a result slot are assigned afterwards.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System.Collections.ObjectModel;

namespace PellaRa.LineGene.Algorithms.Melt
{
    public class MeltAnalyzedTarget : IMeltAnalyzedTarget
    {
        #region Assay

        public Assay Assay { get; private set; }

        #endregion

        #region Detector

        /// <summary>
        /// Returns null when there is no assay, but ChannelIndex below reads Assay directly and so
        /// needs it to be set.
        /// </summary>
        public Detector Detector
        {
            get
            {
                if (this.Assay == null)
                {
                    return null;
                }
                return this.Assay.Detector;
            }
        }

        #endregion

        #region ChannelIndex
        public byte ChannelIndex
        {
            get { return this.Assay.ChannelIndex; }
        }

        #endregion

        #region Wells

        public Collection<AnalyzedWell> Wells { get; private set; }

        #endregion

        #region CtSetting

        public CtAssayAnalysisSetting CtSetting { get; set; }

        #endregion

        #region Logger

        public ILogger Logger { get; set; }

        #endregion

        #region ExperimentType
        public ExperimentType ExperimentType { get; private set; }

        #endregion

        #region MeltSetting
        public MeltAnalysisSetting MeltSetting { get; set; }

        #endregion

        #region MeltData
        public RawFlrData[] MeltData { get; set; }

        #endregion
        #region MeltResult

        public MeltAssayResult MeltResult { get; set; }

        #endregion

        #region Ctor(...)

        /// <summary>
        /// The Wells collection is created here and has a private setter, so callers add wells to
        /// it rather than replacing it.
        /// </summary>
        public MeltAnalyzedTarget(Assay assay, ExperimentType experimentType)
        {
            this.Assay = assay;

            this.Wells = new Collection<AnalyzedWell>();
            this.ExperimentType = experimentType;
        }

        #endregion
    }
}
