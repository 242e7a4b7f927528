/*
 * Evaluates a fitted curve at a given x from the coefficients stored on the FittedCurve; only the
 * RFU and normalized RFU curve types have a formula, and others throw.
 */
using PellaRa.LineGene.Models;
using System;

namespace PellaRa.LineGene.Algorithms.Functions
{
	public class FittedCurveFunction : IFittedCurveFunction
	{
		private readonly FittedCurve fittedCurve;

		public FittedCurveFunction(FittedCurve fittedCurve)
		{
			this.fittedCurve = fittedCurve;
		}

        /// <summary>
        /// 由曲线函数计算得到Y
        /// </summary>
		public double GetY(double x)
		{
			if (fittedCurve.CurveType == CurveType.RFU || fittedCurve.CurveType == CurveType.RFUNormalized)
			{
				return this.GetY_1(x);
			}

            throw new NotImplementedException();
		}

		/// <summary>
		/// Coefficients are read in the order xm, k, a, b, c, v, so at least six are needed; at x =
		/// xm with v = 1 the result is (a + b) / 2 + c * xm.
		/// </summary>
		private double GetY_1(double x)
		{
			double xm = fittedCurve.Coefficients[0];
			double k = fittedCurve.Coefficients[1];
			double a = fittedCurve.Coefficients[2];
			double b = fittedCurve.Coefficients[3];
			double c = fittedCurve.Coefficients[4];
			double v = fittedCurve.Coefficients[5];

			double y = (b - a) / Math.Pow((1 + Math.Exp(k * (x - xm))), v) + a + c * x;

			return y;
		}
	}
}
