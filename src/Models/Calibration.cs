using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The instrument's calibration data and which corrections are switched on.
    /// </summary>
    public class Calibration
    {
        public Calibration()
        {
            Crosstalk = new CrosstalkCalibration();
            Gain = new GainCalibration();
            FlrProportion = new FlrProportionCalibration();
        }

        public bool CrosstalkEnabled { get; set; }

        public bool FlrProportionEnabled { get; set; }

        public CrosstalkCalibration Crosstalk { get; set; }

        public GainCalibration Gain { get; set; }

        public FlrProportionCalibration FlrProportion { get; set; }
    }

    public class CrosstalkCalibration
    {
        public CrosstalkCalibration()
        {
            Gains = new ChannelGainCollection();
            DyeCoes = new List<DyeCoe>();
        }

        public ChannelGainCollection Gains { get; private set; }

        public List<DyeCoe> DyeCoes { get; private set; }
    }

    public class GainCalibration
    {
        /// <summary>
        /// The gain of each 0-based channel.
        /// </summary>
        public byte[] Gains { get; set; }
    }

    public class FlrProportionCalibration
    {
        /// <summary>
        /// Relative response of each well.
        /// </summary>
        public double[] Proportions { get; set; }
    }

    public class ChannelGainCollection : List<ChannelGain>
    {
    }

    /// <summary>
    /// Measured intensity of a 0-based channel at gains 1 to MaxGain (Intensities[gain - 1]).
    /// </summary>
    public class ChannelGain
    {
        public int Channel { get; set; }

        public int MaxGain { get; set; }

        public double[] Intensities { get; set; }
    }

    /// <summary>
    /// Crosstalk coefficients of a dye: its intensity in each 0-based channel at 60 degrees,
    /// and over a temperature range starting at StartTemp, measured at Gains.
    /// </summary>
    public class DyeCoe
    {
        public string DyeName { get; set; }

        public byte[] Gains { get; set; }

        public double[] Intensities { get; set; }

        public int StartTemp { get; set; }

        /// <summary>
        /// Indexed [channelIndex][temperature - StartTemp], one degree apart.
        /// </summary>
        public double[][] MeltIntensities { get; set; }

        public double GetMeltIntensity(int channelIndex, int temp)
        {
            return MeltIntensities[channelIndex][temp - StartTemp];
        }
    }

    public class GainSetting
    {
        /// <summary>
        /// 0 leaves the crosstalk between channels 1 and 2 (0-based) uncorrected.
        /// </summary>
        public int CrosstalkFlag { get; set; }

        /// <summary>
        /// Intensity factor of one gain step above a channel's measured gains.
        /// </summary>
        public double GainZoom { get; set; }
    }
}
