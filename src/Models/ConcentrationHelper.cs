using System.Globalization;

namespace PellaRa.LineGene.Models
{
    public static class ConcentrationHelper
    {
        /// <summary>
        /// The text that names a concentration, e.g. 1.00E+04.
        /// </summary>
        public static string Format(double concentration)
        {
            return concentration.ToString("0.00E+00", CultureInfo.InvariantCulture);
        }
    }
}
