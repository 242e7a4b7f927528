namespace PellaRa.LineGene.Models
{
    public enum CurveType
    {
        RFU,

        RFUNormalized
    }

    /// <summary>
    /// A fitted amplification curve: its kind and its coefficients.
    /// </summary>
    public class FittedCurve
    {
        public CurveType CurveType { get; set; }

        public double[] Coefficients { get; set; }
    }

    public interface IFittedCurveFunction
    {
        double GetY(double x);
    }
}
