/*
 * Clamps intensities below 1 up to 1; Round also rounds larger values to two decimals, e.g.
 * 3.14159 becomes 3.14 and 0.4 becomes 1.
 */
using System;

namespace PellaRa.LineGene.Algorithms
{
    public static class IntensityHelper
    {
        public static double Round(double intensity)
        {
            if (intensity < 1)
                return 1;

            return Math.Round(intensity, 2);
        }

        public static double GetValidIntensity(double intensity)
        {
            if (intensity < 1)
                return 1;
            return intensity;
        }
    }
}
