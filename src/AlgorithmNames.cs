/*
 * Holds the string constants Default, MaxSecondDerivative and Linreg as readonly static fields of
 * a nested Ct struct, used as Ct algorithm names.
 */
namespace PellaRa.LineGene.Algorithms
{
    public static class AlgorithmNames
    {
        public struct Ct
        {
            public readonly static string Default = "Default";
            public readonly static string MaxSecondDerivative = "MaxSecondDerivative";
            public readonly static string Linreg = "Linreg";
        }
    }
}
