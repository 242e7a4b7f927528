/*
 * Holds one well's data for one assay: identity fields set only by a constructor, plus settable
 * Ct, concentration and fitted curve.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public class AnalyzedWell
    {
        public short WellIndex { get; private set; }
        public AssayTaskType TaskType { get; private set; }
        public double KnownConcentration { get; private set; }

        public FittedCurve FittedCurve { get; set; }
        public double Ct { get; set; }
        public double Concentration { get; set; }

        public AnalyzedWell(Well well, Assay assay)
        {
            this.WellIndex = well.WellIndex;

            // The task type and known concentration come from this well's task for the given
            // assay.
            var task = well.FindAssayTask(assay);
            this.TaskType = task.TaskType;
            this.KnownConcentration = task.KnownConcentration;
        }

        public AnalyzedWell(short wellIndex, AssayTaskType taskType, double knownConcentration)
        {
            this.WellIndex = wellIndex;
            this.TaskType = taskType;
            this.KnownConcentration = knownConcentration;
        }
    }
}
