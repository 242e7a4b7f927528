/*
 * Scales fluorescence between detector gains for one channel. Up to a channel's MaxGain it uses
 * the measured per-gain intensity table, and beyond MaxGain it applies GainSetting.GainZoom once
 * per gain step. Results are memoized per instance.
 */
using PellaRa.LineGene.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Algorithms.Commons
{
    internal class CrosstalkGains
    {
        public readonly ChannelGainCollection Gains;
        private Dictionary<int, double> _gainZooms = new Dictionary<int, double>();
        public CrosstalkGains(ChannelGainCollection gains)
        {
            Gains = gains;
        }

        /// <summary>
        /// Gains are 1-based indexes into gain.Intensities. Example: MaxGain 10, old 8, new 12
        /// gives Intensities[9]/Intensities[7] · GainZoom². A channel with no table entry gets
        /// GainZoom^(new - old).
        /// </summary>
        public double GetGainZoom(int channelIndex, int newGain, int oldGain, GainSetting gainSetting)
        {
            // Packs channel, new gain and old gain into one int. Example: channel 2, new 5, old 3
            // gives 131072 + 1280 + 3 = 132355.
            var key = (channelIndex << 16) + (newGain << 8) + oldGain;
            if (!_gainZooms.ContainsKey(key))
            {
                double zoom = 1;
                var oldGain2 = oldGain;
                var newGain2 = newGain;
                var gain = Gains.Where(x => x.Channel == channelIndex).FirstOrDefault();
                if (gain != null)
                {
                    if (newGain > gain.MaxGain)
                    {
                        if (oldGain <= gain.MaxGain)
                        {
                            zoom = gain.Intensities[gain.MaxGain - 1] / gain.Intensities[oldGain - 1];
                            oldGain2 = gain.MaxGain;
                        }
                    }
                    else
                    {
                        if (oldGain <= gain.MaxGain)
                        {
                            zoom = gain.Intensities[newGain - 1] / gain.Intensities[oldGain - 1];
                            oldGain2 = newGain2;
                        }
                        else
                        {
                            zoom = gain.Intensities[newGain - 1] / gain.Intensities[gain.MaxGain - 1];
                            newGain2 = gain.MaxGain;
                        }
                    }
                }
                // Only the part of the change beyond MaxGain remains here. When old is above
                // MaxGain and new is within it, the exponent is negative and scales the value
                // down.
                if (oldGain2 != newGain2)
                {
                    zoom *= System.Math.Pow(gainSetting.GainZoom, newGain2 - oldGain2);
                }
                _gainZooms.Add(key, zoom);
            }
            return _gainZooms[key];
        }
    }
}
