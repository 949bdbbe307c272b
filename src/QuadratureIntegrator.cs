using System;

namespace Acoustics
{
    public class QuadratureIntegrator
    {
        private readonly IResponseCurve curve;
        private readonly ICoefficientSet coefficients;

        /// <summary>
        /// Applies a fixed rule: points placed at Nodes fractions of the interval, weighted by
        /// Weights.
        /// </summary>
        public QuadratureIntegrator(IResponseCurve function, ICoefficientSet coefficientSet)
        {
            if (function == null || coefficientSet == null)
            {
                throw new ArgumentNullException();
            }
            curve = function;
            coefficients = coefficientSet;
        }

        /// <summary>
        /// Quadrate function
        /// </summary>
        public double Integrate(double lower, double upper)
        {
            if (lower > upper)
            {
                throw new ArgumentException();
            }
            // Assumes the weights sum to one, so the weighted sum is a mean and scaling by the
            // width gives the integral.
            return WeightedSum(lower, upper) * (upper - lower);
        }

        /// <summary>
        /// Quadrate function
        /// </summary>
        public double IntegrateNormalized(double lower, double upper)
        {
            if (lower > upper)
            {
                throw new ArgumentException();
            }
            // Returns the weighted mean over the interval without scaling by its width.
            return WeightedSum(lower, upper);
        }

        /// <summary>
        /// Quadrate function
        /// </summary>
        private double WeightedSum(double lower, double upper)
        {
            double width = upper - lower;
            double sum = 0.0;
            int i;
            for (i = 0; i < coefficients.Order; i++)
            {
                // Nodes gives the fractional position in [lower, upper] and Weights the
                // weight; both must have at least Order entries.
                sum = sum + coefficients.Weights[i] * 
                    curve.Evaluate(lower + width * coefficients.Nodes[i]);
            }
            return sum;
        }
    }
}
