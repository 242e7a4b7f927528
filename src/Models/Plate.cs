using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    public enum AssayTaskType
    {
        Unknown,

        Standard,

        Nc,

        Pc,

        HOMO_WT,

        HOMO_MUT,

        HETE
    }

    /// <summary>
    /// The plate; Wells holds every position in WellIndex order.
    /// </summary>
    public class Plate
    {
        public Plate(int wellCount)
        {
            Wells = new WellCollection();
            for (short i = 0; i < wellCount; i++)
            {
                Wells.Add(new Well(i));
            }
        }

        public WellCollection Wells { get; private set; }

        /// <summary>
        /// Assays of all well tasks, in the order they first appear on the plate.
        /// </summary>
        public List<Assay> GetUsedAssays()
        {
            return Wells.SelectMany(x => x.Tasks).SelectMany(x => x.Assays).Distinct().ToList();
        }

        public List<Detector> GetUsedDetectors()
        {
            return Wells.SelectMany(x => x.Tasks).Select(x => x.Detector).Distinct().ToList();
        }
    }

    public class WellCollection : List<Well>
    {
    }

    /// <summary>
    /// One plate position with its detector tasks; a well with no task has empty Tasks.
    /// </summary>
    public class Well
    {
        public Well(short wellIndex)
        {
            WellIndex = wellIndex;
            Tasks = new DetectorTaskCollection();
        }

        public short WellIndex { get; private set; }

        public string SampleId { get; set; }

        public DetectorTaskCollection Tasks { get; private set; }

        public AssayTask FindAssayTask(Assay assay)
        {
            return Tasks.FindAssayTask(assay);
        }

        public IEnumerable<AssayTask> FindAssayTasks(Func<AssayTask, bool> predicate)
        {
            return Tasks.SelectMany(x => x.AssayTasks).Where(predicate);
        }
    }

    public class DetectorTaskCollection : List<DetectorTask>
    {
        public AssayTask FindAssayTask(Assay assay)
        {
            return this.SelectMany(x => x.AssayTasks).FirstOrDefault(x => x.Assay == assay);
        }
    }

    /// <summary>
    /// A detector placed in a well, with one task per assay of the detector.
    /// </summary>
    public class DetectorTask
    {
        public DetectorTask(Detector detector)
        {
            Detector = detector;
            AssayTasks = new List<AssayTask>();
        }

        public Detector Detector { get; private set; }

        public List<AssayTask> AssayTasks { get; private set; }

        public IEnumerable<Assay> Assays
        {
            get { return AssayTasks.Select(x => x.Assay); }
        }
    }

    public class AssayTask
    {
        public AssayTask(Assay assay, AssayTaskType taskType)
        {
            Assay = assay;
            TaskType = taskType;
        }

        public Assay Assay { get; private set; }

        public AssayTaskType TaskType { get; set; }

        /// <summary>
        /// Known concentration of a standard.
        /// </summary>
        public double KnownConcentration { get; set; }

        public byte ChannelIndex
        {
            get { return Assay.ChannelIndex; }
        }
    }
}
