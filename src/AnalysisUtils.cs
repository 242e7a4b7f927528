/*
 * Fits a straight line to points by ordinary least squares and returns its slope, intercept and
 * correlation coefficient r.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PellaRa.LineGene.Algorithms
{
    public class LinearLeastSquareMethodResult
    {
        public readonly float Slope;
        public readonly float Intercept;
        public readonly float r;

        public LinearLeastSquareMethodResult(float slope, float intercept, float r)
        {
            this.Slope = slope;
            this.Intercept = intercept;
            this.r = r;
        }

        public float GetY(float x)
        {
            return this.Intercept + this.Slope * x;
        }
    }

    public static class LinearLeastSquareMethod
    {
        /// <summary>
        /// Centred sums give slope Sxy/SSxx, r = Sxy/sqrt(SSxx*Sy) and intercept yav - xav*slope;
        /// e.g. (0,1),(1,3),(2,5) gives Sxy 4, SSxx 2, Sy 8, so slope 2, r 1, intercept 1. Average
        /// throws on an empty sequence.
        /// </summary>
        public static LinearLeastSquareMethodResult Fitting(IEnumerable<PointF> points)
        {
            float SSxx = 0;

            float xav = points.Average(pt => pt.X);
            float yav = points.Average(pt => pt.Y);

            float Sxy = 0, Sy = 0, k, b, r;
            foreach (var pt in points)
            {
                Sxy += (pt.X - xav) * (pt.Y - yav);
                SSxx += (pt.X - xav) * (pt.X - xav);
                Sy += (pt.Y - yav) * (pt.Y - yav);
            }

            // When all x are equal the slope is undefined, so float.MaxValue is returned for slope
            // and intercept with r 0.
            if (SSxx == 0)
            {
                return new LinearLeastSquareMethodResult(float.MaxValue, float.MaxValue, 0);
            }

            k = Sxy / SSxx;
            r = Sxy / (float)Math.Sqrt(SSxx * Sy);

            b = yav - xav * k;

            return new LinearLeastSquareMethodResult(k, b, r);
        }
    }
}
