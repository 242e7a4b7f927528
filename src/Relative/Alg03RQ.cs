/*
 * Declares value types for exchanging relative-quantification settings and results with unmanaged
 * code. Two structs use sequential layout with explicit 32-bit integer and 64-bit double
 * marshalling, so declaration order is the memory layout. A third wraps an array whose first two
 * slots are read as a mean and a standard deviation.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    public static class Alg03RQ
    {
        private static readonly ILogger log = LogManager.GetCurrentClassLogger();

        #region Nested types

        /// <summary>
        /// Five 32-bit integers in declaration order; reordering or inserting fields changes the
        /// layout unmanaged callers see.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RqSetting
        {
            [MarshalAs(UnmanagedType.I4)]
            public int Alg;

            [MarshalAs(UnmanagedType.I4)]
            public int TubeKind;

            [MarshalAs(UnmanagedType.I4)]
            public int ErrBarKind;

            [MarshalAs(UnmanagedType.I4)]
            public int ConfidenceLevel;

            [MarshalAs(UnmanagedType.I4)]
            public int StandardDeviations;

            /// <summary>
            /// Writes every field as "Name=value,", trailing comma included, e.g.
            /// "Alg=1,TubeKind=2,ErrBarKind=1,ConfidenceLevel=0,StandardDeviations=0,".
            /// </summary>
            public override string ToString()
            {
                var msg = new StringBuilder();
                msg.AppendFormat("Alg={0},", Alg);
                msg.AppendFormat("TubeKind={0},", TubeKind);
                msg.AppendFormat("ErrBarKind={0},", ErrBarKind);
                msg.AppendFormat("ConfidenceLevel={0},", ConfidenceLevel);
                msg.AppendFormat("StandardDeviations={0},", StandardDeviations);
                return msg.ToString();
            }
        }

        /// <summary>
        /// Seven doubles marshalled in the declared order, Mean first and DeltaDeltaCt last;
        /// ToString prints them in another order, which has no effect on layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RqResult
        {
            [MarshalAs(UnmanagedType.R8)]
            public Double Mean;

            [MarshalAs(UnmanagedType.R8)]
            public Double SD;

            [MarshalAs(UnmanagedType.R8)]
            public Double SE;

            [MarshalAs(UnmanagedType.R8)]
            public Double RQ;

            [MarshalAs(UnmanagedType.R8)]
            public Double RQMin;

            [MarshalAs(UnmanagedType.R8)]
            public Double RQMax;

            [MarshalAs(UnmanagedType.R8)]
            public Double DeltaDeltaCt;

            public override string ToString()
            {
                var msg = new StringBuilder();
                msg.AppendFormat("RQ={0},", RQ);
                msg.AppendFormat("RQMin={0},", RQMin);
                msg.AppendFormat("RQMax={0},", RQMax);
                msg.AppendFormat("Mean={0},", Mean);
                msg.AppendFormat("SD={0},", SD);
                msg.AppendFormat("SE={0},", SE);
                msg.AppendFormat("DeltaDeltaCt={0},", DeltaDeltaCt);
                return msg.ToString();
            }
        }

        /// <summary>
        /// Mean reads slot 0 and SD reads slot 1 of Data; a null array or one with fewer than two
        /// elements makes these getters throw.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MiddleResult
        {
            public double[] Data;

            public double Mean
            {
                get { return Data[0]; }
            }

            public double SD
            {
                get { return Data[1]; }
            }
        }

        #endregion
    }
}
