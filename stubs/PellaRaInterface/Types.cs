// Stand-in for the instrument maker's native numeric library (PellaRaInterface): the data shapes the
// library exchanges with it; see README.md.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaRaInterface
{
    public enum FitMethod
    {
        Sigmod,

        Linreg
    }

    /// <summary>
    /// Fit of one well's curve. Startpoint and Endpoint are the baseline cycles, 1-based and
    /// inclusive; SigmoidCoeff are the amplification part of the six-coefficient curve
    /// (xm, k, a, b, c, v).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FittingResult
    {
        public short Method;

        public short Startpoint;

        public short Endpoint;

        public double Cy0;

        public double[] SigmoidCoeff;
    }

    /// <summary>
    /// Alg 1 delta-delta Ct, 2 standard curve; ErrBarKind 1 confidence level (ConfidenceLevel is
    /// an index into 95, 97, 99, 99.5, 99.7, 99.9), 2 StandardDeviations standard deviations.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RqSetting
    {
        public int Alg;

        public int TubeKind;

        public int ErrBarKind;

        public int ConfidenceLevel;

        public int StandardDeviations;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RqResult
    {
        public double Mean;

        public double SD;

        public double DeltaDeltaCt;

        public double RQ;

        public double RqMin;

        public double RqMax;
    }

    /// <summary>
    /// Limits a melt peak must meet: MinPeakHeight on the normalised derivative; MaxPeakWidth,
    /// MinPeakWidth and MinDistanceBetweenPeak in degrees, not points: melts are read in steps of
    /// 0.1 to 0.5 degree, and a product's peak is some 2 to 9 degrees wide at its foot at any
    /// step, but anything from 4 to 90 points. The width is 4 Sigma of the fitted Gaussian (its
    /// width where it has fallen to 14% of its height), the distance is between peak centres, and
    /// PeakQuality is the least R² of the Gaussian over the peak.
    /// </summary>
    public class GaussPeakProperty
    {
        public double MinPeakHeight;

        public double MaxPeakWidth;

        public double MinPeakWidth;

        public double MinDistanceBetweenPeak;

        public double PeakQuality;
    }

    /// <summary>
    /// Gaussian peaks A·exp(-(x - Mu)² / (2·Sigma²)).
    /// </summary>
    public class GaussCoeff
    {
        public GaussCoeff()
        {
            Mu = new List<double>();
            A = new List<double>();
            Sigma = new List<double>();
        }

        public List<double> Mu { get; private set; }

        public List<double> A { get; private set; }

        public List<double> Sigma { get; private set; }
    }

    /// <summary>
    /// Indices of the local maxima of a curve, with the curve (X, Y) they were found on.
    /// </summary>
    public class GaussPeakCandidates : List<int>
    {
        public GaussPeakCandidates(double[] x, double[] y)
        {
            X = x;
            Y = y;
        }

        public double[] X { get; private set; }

        public double[] Y { get; private set; }
    }

    /// <summary>
    /// Parameters of the modelled melting transitions, passed by reference to the native code:
    /// N scales the peak heights, beta is the steepness of each logistic transition (1/degree)
    /// and Cm its shape exponent (generalised logistic; 1 is the plain logistic).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SigmoidCoeffParam
    {
        public double N;

        public double Cm;

        public double beta;
    }
}
