/*
 * Defines the result record of an S-curve fit as a struct whose fields carry explicit marshalling
 * types, so it can cross into unmanaged code as a fixed block of doubles and 16-bit integers. Its
 * ToString flattens the values into a single comma-separated line of name=value pairs for logging.
 * The context and target interfaces expose these records per analyzed well through their
 * SCurveResults dictionaries.
 */
using System.Text;
using PellaRaInterface;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System.Runtime.InteropServices;

namespace PellaRa.LineGene.Algorithms.Commons
{
    public static class Alg01
    {
        /// <summary>
        /// Structs default to sequential layout, so the field order here is the unmanaged layout:
        /// twelve 8-byte doubles (KneeCycle, Efficiency, Cy0Ct, LinregBaseline, Coefficient1 to
        /// Coefficient8) followed by three 2-byte shorts. Reordering, adding or retyping a field
        /// shifts every later value that native code reads.
        /// </summary>
        public struct SCurveFittingResult
        {
            [MarshalAs(UnmanagedType.R8)]
            public double KneeCycle;

            [MarshalAs(UnmanagedType.R8)]
            public double Efficiency;

            [MarshalAs(UnmanagedType.R8)]
            public double Cy0Ct;

            [MarshalAs(UnmanagedType.R8)]
            public double LinregBaseline;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient1;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient2;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient3;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient4;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient5;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient6;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient7;

            [MarshalAs(UnmanagedType.R8)]
            public double Coefficient8;

            /// <summary>
            /// The cycle bounds and UsedMethod are marshalled as 2-byte integers, so they follow
            /// the doubles without padding between them.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public short BaselineStartCycle;

            [MarshalAs(UnmanagedType.I2)]
            public short BaselineEndCycle;

            [MarshalAs(UnmanagedType.I2)]
            public short UsedMethod;

            /// <summary>
            /// Each pair ends in a comma, including the last one, giving for example
            /// "KneeCycle=18.2,Efficiency=0.95,...,C8=0,". Coefficients appear as C1 to C8, and
            /// numbers use the current culture's formatting because no format provider is passed.
            /// </summary>
            public override string ToString()
            {
                var result = new StringBuilder();
                result.AppendFormat("KneeCycle={0},", KneeCycle);
                result.AppendFormat("Efficiency={0},", Efficiency);
                result.AppendFormat("Cy0Ct={0},", Cy0Ct);
                result.AppendFormat("LinregBaseline={0},", LinregBaseline);
                result.AppendFormat("BaselineStartCycle={0},", BaselineStartCycle);
                result.AppendFormat("BaselineEndCycle={0},", BaselineEndCycle);
                result.AppendFormat("C1={0},", Coefficient1);
                result.AppendFormat("C2={0},", Coefficient2);
                result.AppendFormat("C3={0},", Coefficient3);
                result.AppendFormat("C4={0},", Coefficient4);
                result.AppendFormat("C5={0},", Coefficient5);
                result.AppendFormat("C6={0},", Coefficient6);
                result.AppendFormat("C7={0},", Coefficient7);
                result.AppendFormat("C8={0},", Coefficient8);
                return result.ToString();
            }
        }
    }
}
