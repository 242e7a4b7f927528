/*
 * Bundles the wells and, for relative quantification, the settings and result objects an analysis
 * reads, built either from one QuantiPlex experiment or from a study's merged experiment.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public class AnalysisContext
    {
        public readonly WellCollection Wells;
                                
        public AnalysisContext(WellCollection wells)
        {
            this.Wells = wells;
        }

        /// <summary>
        /// Collects the distinct detectors across every task of every well, using List.Contains to
        /// skip repeats, and returns them sorted by Name as an array; no wells or tasks gives an
        /// empty array.
        /// </summary>
        public IEnumerable<Detector> GetUsedDetectors()
        {
            var list = new List<Detector>();
            foreach (var well in this.Wells)
            {
                foreach (var dt in well.Tasks)
                {
                    if (!list.Contains(dt.Detector))
                        list.Add(dt.Detector);
                }
            }

            return list.OrderBy(x => x.Name).ToArray();
        }
    }

    public class RqAnalysisContext : AnalysisContext
    {
        public readonly RqAnalysisSetting RqSetting;
        public readonly CtWcResultCollection WcResults;
        public readonly RqResult RqResult;

        public RqAnalysisContext(Experiment exper)
            : base(exper.Plate.Wells)
        {
            // Rejects anything but a QuantiPlex experiment that has quantitation results and a
            // non-null RqSetting, so the fields below can be read from its analysis.
            if (exper.Experiment_Property.ExperimentType != ExperimentType.QuantiPlex ||
                !exper.HasQuanResult() ||
                exper.Analysis == null ||
                exper.Analysis.Setting == null ||
                exper.Analysis.Setting.RqSetting == null
                )
            {
                throw new System.Exception("Invalid experiment.");
            }

            this.RqSetting = exper.Analysis.Setting.RqSetting;
            this.WcResults = exper.Analysis.Result.WcResults;
            this.RqResult = exper.Analysis.Result.RqResult;
        }

        /// <summary>
        /// Takes everything from the study's merged experiment without the checks the experiment
        /// constructor makes.
        /// </summary>
        public RqAnalysisContext(GeneStudyInfo studyInfo)
            : base(studyInfo.MergedExperiment.Wells)
        {
            this.RqSetting = studyInfo.RqSetting;
            this.WcResults = studyInfo.MergedExperiment.WcResults;
            this.RqResult = studyInfo.RqResult;
        }
    }
}
