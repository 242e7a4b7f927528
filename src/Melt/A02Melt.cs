/*
 * Holds a struct of melt control parameters and a shared default whose Used flag is false and
 * whose numeric limits are all zero.
 */
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Melt
{
    public static class A02Melt
    {
        #region ControlParams

        public static readonly ControlParams EmptyControlParams = new ControlParams
        {
            Used = false,
            MinTm = 0,
            MaxWidth = 0,
            MinWidth = 0,
            PeakSpace = 0,
            PeakCloseFactor = 0,
            MinTem = 0,
            MaxTem = 0
        };
        /// <summary>
        /// As a struct it is copied on assignment, so changing a copy taken from EmptyControlParams
        /// leaves the shared default unchanged.
        /// </summary>
        public struct ControlParams
        {
            public bool Used { get; set; }
            public double MinTm { get; set; }
            public double MaxWidth { get; set; }
            public double MinWidth { get; set; }
            public double PeakSpace { get; set; }
            public double PeakCloseFactor { get; set; }
            public double MinTem { get; set; }
            public double MaxTem { get; set; }
        }

        #endregion

    }
}
