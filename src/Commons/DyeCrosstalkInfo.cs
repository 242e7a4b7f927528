/*
 * Estimates how much of a source dye's signal appears in another channel, using that dye's
 * coefficient table. The ratio of dest-channel to source-channel coefficient intensity is taken at
 * the nearest whole temperature, with both rescaled from the table's recorded gains to the
 * destination gain through the shared CrosstalkGains cache. Temperatures outside the melt table
 * are extrapolated from straight lines fitted to its first or last four points.
 */
using PellaRa.LineGene.Models;
using System.Drawing;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Commons
{
    internal class DyeCrosstalkInfo
    {
        public readonly CrosstalkGains Gains;
        public readonly DyeCoe SrcCoe;
        public readonly int SrcChannelIndex;
        public GainSetting GainSetting;
        private System.Collections.Generic.Dictionary<int, LinearLeastSquareMethodResult> _lows;
        private System.Collections.Generic.Dictionary<int, LinearLeastSquareMethodResult> _highs;

        public DyeCrosstalkInfo(DyeCoe srcCoe, int srcChannelIndex, CrosstalkGains gains, GainSetting gainSet)
        {
            SrcCoe = srcCoe;
            Gains = gains;
            SrcChannelIndex = srcChannelIndex;
            GainSetting = gainSet;
        }

        /// <summary>
        /// Both channels are scaled to destGain, each from the gain recorded in SrcCoe.Gains for
        /// that channel. Example: with equal gains and coefficient intensities of 1000 (source) and
        /// 50 (dest), a source reading of 2000 gives 100.
        /// </summary>
        public double GetCrosstalkIntensity(double gainScaleSrcIntensity, int destChannelIndex, byte destGain, double temp)
        {
            int roundedTemp = (int)System.Math.Round(temp);
            var srcIntensity = GetIntensity(SrcChannelIndex, destGain, SrcCoe.Gains[SrcChannelIndex], roundedTemp);
            var destIntensity = GetIntensity(destChannelIndex, destGain, SrcCoe.Gains[destChannelIndex], roundedTemp);
            return gainScaleSrcIntensity * (destIntensity / srcIntensity);
        }

        private double GetIntensity(int channelIndex, byte newGain, byte oldGain, int temp)
        {
            double intensity = _GetIntensity(channelIndex, temp);
            // Coefficient values below 0.01, including zero or negative ones, are raised to 0.01
            // before gain scaling, so a zero coefficient cannot make the ratio divide by zero.
            if (intensity < 0.01)
            {
                intensity = 0.01;
            }
            intensity *= Gains.GetGainZoom(channelIndex, newGain, oldGain, this.GainSetting); //detget augment up to the target gain
            return intensity;
        }

        private double _GetIntensity(int channelIndex, int temp)
        {
            // 60 is checked first, so it uses SrcCoe.Intensities even when 60 lies inside the melt
            // table's range.
            if (temp == 60)
            {
                return SrcCoe.Intensities[channelIndex];
            }
            else if (temp >= SrcCoe.StartTemp && temp < SrcCoe.StartTemp + SrcCoe.MeltIntensities[0].Length)
            {
                return SrcCoe.GetMeltIntensity(channelIndex, temp);
            }
            else if (temp < SrcCoe.StartTemp)
            {
                if (_lows == null)
                {
                    _lows = new System.Collections.Generic.Dictionary<int, LinearLeastSquareMethodResult>();
                }
                if (!_lows.ContainsKey(channelIndex))
                {
                    // The fit uses the first four melt points at StartTemp to StartTemp+3.
                    // Example: with StartTemp 40, a temperature of 35 is read from the line
                    // through 40 to 43. The fit is built once per channel and reused.
                    var tempIndex = SrcCoe.StartTemp;
                    var points = SrcCoe.MeltIntensities[channelIndex].Take(4).Select(x => new PointF(tempIndex++, (float)x)).ToArray();
                    var line = LinearLeastSquareMethod.Fitting(points);
                    _lows.Add(channelIndex, line);
                }
                return _lows[channelIndex].GetY(temp);
            }
            else
            {
                if (_highs == null)
                {
                    _highs = new System.Collections.Generic.Dictionary<int, LinearLeastSquareMethodResult>();
                }
                if (!_highs.ContainsKey(channelIndex))
                {
                    // The fit uses the last four melt points. Example: with StartTemp 40 and 50
                    // points, a temperature of 95 is read from the line through 86 to 89.
                    var tempIndex = SrcCoe.StartTemp + SrcCoe.MeltIntensities[channelIndex].Length - 4;
                    var points = SrcCoe.MeltIntensities[channelIndex].Skip(SrcCoe.MeltIntensities[channelIndex].Length - 4).Select(x => new PointF(tempIndex++, (float)x)).ToArray();
                    var line = LinearLeastSquareMethod.Fitting(points);
                    _highs.Add(channelIndex, line);
                }
                return _highs[channelIndex].GetY(temp);
            }
        }
    }
}
