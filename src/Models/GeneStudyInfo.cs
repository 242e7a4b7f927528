namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A gene study: the wells and Ct results of several experiments merged into one, with the
    /// RQ setting and result.
    /// </summary>
    public class GeneStudyInfo
    {
        public GeneStudyInfo()
        {
            MergedExperiment = new MergedExperiment();
            RqSetting = new RqAnalysisSetting();
            RqResult = new RqResult();
        }

        public MergedExperiment MergedExperiment { get; private set; }

        public RqAnalysisSetting RqSetting { get; set; }

        public RqResult RqResult { get; private set; }
    }

    public class MergedExperiment
    {
        public MergedExperiment()
        {
            Wells = new WellCollection();
            WcResults = new CtWcResultCollection();
        }

        public WellCollection Wells { get; private set; }

        public CtWcResultCollection WcResults { get; private set; }
    }
}
