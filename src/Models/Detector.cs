using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    public class Detector
    {
        public Detector(string name)
        {
            Name = name;
            Assays = new List<Assay>();
        }

        public string Name { get; set; }

        public List<Assay> Assays { get; private set; }
    }

    /// <summary>
    /// One target of a detector, read on the channel of its dye.
    /// </summary>
    public class Assay
    {
        /// <summary>
        /// The new assay is added to the detector's assays.
        /// </summary>
        public Assay(Detector detector, string name, Dye dye)
        {
            Detector = detector;
            Name = name;
            Dye = dye;
            detector.Assays.Add(this);
        }

        public Detector Detector { get; private set; }

        public string Name { get; set; }

        public Dye Dye { get; set; }

        public string DyeName
        {
            get { return Dye.Name; }
        }

        /// <summary>
        /// 0-based channel of the dye.
        /// </summary>
        public byte ChannelIndex
        {
            get { return (byte)(Dye.Channel - 1); }
        }
    }

    public class Dye
    {
        public Dye(string name, int channel)
        {
            Name = name;
            Channel = channel;
        }

        public string Name { get; set; }

        /// <summary>
        /// 1-based channel.
        /// </summary>
        public int Channel { get; set; }
    }

    public class DyeCollection : List<Dye>
    {
        /// <summary>
        /// The 1-based channel of the named dye.
        /// </summary>
        public int GetChannelByDye(string dyeName)
        {
            return this.First(x => x.Name == dyeName).Channel;
        }
    }
}
