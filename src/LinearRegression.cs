/*
 * Fits the line y = intercept + slope·x by least squares, optionally weighting each point by
 * 1/sigma², and reports the parameter errors and chi-square. The slope comes from x values centred
 * on their weighted or plain mean.
 */
using System;

namespace Acoustics
{
    public class LinearRegression
    {
        /// <summary>
        /// A non-zero useWeights selects sigma weighting, which then needs count entries, none of
        /// them zero. Unweighted example: x 0,1,2 and y 1,3,5 give meanX 1, t −1,0,1, sumTT 2,
        /// slope (−1+5)/2 = 2 and intercept (9−3·2)/3 = 1.
        /// </summary>
        public static void FitLine(double[] x, double[] y, int 
            count, double[] sigma, int useWeights, out double intercept, out double slope, 
            out double interceptError, out double slopeError, out double chiSquare, out double 
            quality)
        {
            double sumX = 0.0;
            double sumY = 0.0;
            double sumTT = 0.0;
            int i;
            double weight;
            double t;
            double meanX;
            double sumWeights;
            slope = 0.0;
            if (useWeights != 0) 
            {
                sumWeights = 0.0;
                for (i = 0; i < count; i++) 
                {
                    weight = 1.0 / (sigma[i] * sigma[i]);
                    sumWeights = sumWeights + weight;
                    sumX = sumX + x[i] * weight;
                    sumY = sumY + y[i] * weight;
                }
            }
            else 
            {
                for (i = 0; i < count; i++) 
                {
                    sumX = sumX + x[i];
                    sumY = sumY + y[i];
                }
                sumWeights = count;
            }
            meanX = sumX / sumWeights;
            if (useWeights != 0) 
            {
                for (i = 0; i < count; i++) 
                {
                    t = (x[i] - meanX) / sigma[i];
                    sumTT = sumTT + t * t;
                    slope = slope + t * y[i] / sigma[i];
                }
            }
            else 
            {
                for (i = 0; i < count; i++) 
                {
                    t = x[i] - meanX;
                    sumTT = sumTT + t * t;
                    slope = slope + t * y[i];
                }
            }
            slope = slope / sumTT;
            intercept = (sumY - sumX * slope) / sumWeights;
            interceptError = Math.Sqrt((1.0 + sumX * sumX / (sumWeights * sumTT)) / sumWeights);
            slopeError = Math.Sqrt(1.0 / sumTT);
            chiSquare = 0.0;
            quality = 1.0;

            // Without sigma the errors assume unit scatter, so they are rescaled by the residual
            // spread sqrt(chiSquare/(count−2)), which needs count above 2.
            if (useWeights == 0) 
            {
                for (i = 0; i < count; i++) 
                {
                    chiSquare = chiSquare + 
                        (y[i] - intercept - slope * x[i]) * (y[i] 
                        - intercept - slope * x[i]);
                }
                double scale = Math.Sqrt(chiSquare / (count - 2));
                interceptError = interceptError * scale;
                slopeError = slopeError * scale;
            }
            else 
            {
                for (i = 0; i < count; i++) 
                {
                    chiSquare = chiSquare + 
                        (y[i] - intercept - slope * 
                            x[i]) / sigma[i] * 
                        ((y[i] - intercept - 
                        slope * x[i]) / sigma[i]);
                }
                if (count > 2)
                {
                    quality = 0.0;
                }
            }
        }
    }
}
