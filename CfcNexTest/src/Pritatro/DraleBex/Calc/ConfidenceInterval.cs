using System;
using System.Windows.Forms.DataVisualization.Charting;

namespace Pritatro.DraleBex.Calc
{
    /// <summary>
    /// Binomial confidence intervals for x successes out of n trials; confidencePercent is a
    /// fraction strictly between 0 and 1, such as 0.95.
    /// </summary>
    public class ConfidenceInterval
    {
        /// <summary>
        /// Returns the tighter of the adjusted Wald and Clopper-Pearson intervals.
        /// </summary>
        /// <param name="lower">Returns the lower limit of the confidence interval</param>
        /// <param name="upper">Returns the upper limit of the confidence interval</param>
        /// <param name="numberOfPassOrFails">Number of pass or fail tests that have been run in the chamber testing</param>
        /// <param name="totalSamples">The total number of samples pass or failed during the chamber testing</param>
        /// <param name="confidencePercent">The confidence percentage you want for the product</param>
        public static void Get(out double lower, out double upper, int numberOfPassOrFails, int totalSamples, double confidencePercent)
        {
            int x = numberOfPassOrFails;
            int n = totalSamples;

            if (totalSamples > 0)
            {
                double lowerWald, lowerCP, upperWald, upperCP;

                GetAdjustedWald(out lowerWald, out upperWald, x, n, confidencePercent);
                GetClopperPearson(out lowerCP, out upperCP, x, n, confidencePercent);

                lower = (lowerWald < lowerCP) ? lowerCP : lowerWald;
                upper = (upperWald > upperCP) ? upperCP : upperWald;
            }
            else
            {
                lower = double.MinValue;
                upper = double.MaxValue;
            }
        }

        /// <summary>
        /// Calculates the Clopper-Pearson confidence interval.
        /// </summary>
        /// <param name="lower">Returns the lower limit of the confidence interval</param>
        /// <param name="upper">Returns the upper limit of the confidence interval</param>
        /// <param name="numberOfPassOrFails">Number of pass or fail tests that have been run in the chamber testing</param>
        /// <param name="totalSamples">The total number of samples pass or failed during the chamber testing</param>
        /// <param name="confidencePercent">The confidence percentage you want for the product</param>
        public static void GetClopperPearson(out double lower, out double upper, int numberOfPassOrFails, int totalSamples, double confidencePercent)
        {
            int x = numberOfPassOrFails;
            int n = totalSamples;

            if (x > n)
            {
                throw new ArgumentException("Value for x cannot be less than value for n", x.ToString());
            }

            if ((confidencePercent <= 0.0) || (confidencePercent >= 1.0))
            {
                throw new ArgumentException("The confidencePercent variable does not meet rule of 0 < confidence percent < 1", confidencePercent.ToString());
            }

            if (x < 0)
            {
                throw new ArgumentException("Value for x cannot be less than 0", x.ToString());
            }

            // We use a dummy chart provider to provide access to the 
            // DataManipulator object.
            Chart c = new Chart();

            // Calculate alpha
            double alpha = 100.0 - confidencePercent * 100.0;
            alpha = alpha / 200.0;

            // Calculate the parameters needed for the Clopper-Pearson formulas.
            double fA = (x == 0) ? 0.0 : c.DataManipulator.Statistics.InverseFDistribution(alpha,
                                                                                         2 * n - 2 * x + 2,
                                                                                         2 * x);
            double fB = (x == n) ? 1.0 : c.DataManipulator.Statistics.InverseFDistribution(alpha,
                                                                                         2 * x + 2,
                                                                                         2 * n - 2 * x);

            // Both bounds use the F-distribution form of the exact interval. Example: x = 0 with n
            // = 10 gives a lower bound of 0.
            lower = (x == 0) ? 0.0 : Math.Pow((1.0 + ((n - x + 1.0) / ((x) / fA))), -1);

            upper = (x == n) ? 1.0 : Math.Pow((1.0 + ((n - x) / ((x + 1) * fB))), -1);

            // Bounds checking (this should never need to be done but is being redundant.. just in case.)
            if (lower < 0.0)
            {
                lower = 0;
            }

            if (upper > 1)
            {
                upper = 1;
            }
        }

        /// <summary>
        /// Calculates the Wald confidence interval.
        /// </summary>
        /// <param name="lower">Returns the lower limit of the confidence interval</param>
        /// <param name="upper">Returns the upper limit of the confidence interval</param>
        /// <param name="numberOfPassOrFails">Number of pass or fail tests that have been run in the chamber testing</param>
        /// <param name="totalSamples">The total number of samples pass or failed during the chamber testing</param>
        /// <param name="confidencePercent">The confidence percentage you want for the product</param>
        public static void GetWald(out double lower, out double upper, int numberOfPassOrFails, int totalSamples, double confidencePercent)
        {
            int x = numberOfPassOrFails;
            int n = totalSamples;

            if (x > n)
            {
                throw new ArgumentException("Value for x cannot be less than value for n", x.ToString());
            }

            if ((confidencePercent <= 0.0) || (confidencePercent >= 1.0))
            {
                throw new ArgumentException("The confidencePercent variable does not meet rule of 0 < confidence percent < 1", confidencePercent.ToString());
            }

            if (x < 0)
            {
                throw new ArgumentException("Value for x cannot be less than 0", x.ToString());
            }

            // We use a dummy chart provider to provide access to the 
            // DataManipulator object.
            Chart c = new Chart();

            // Calculate alpha
            double alpha = 100.0 - confidencePercent * 100.0;
            alpha = alpha / 200.0;
            // InverseNormalDistribution(0.025) is about -1.96, so the sign is flipped to get a
            // positive z.
            double z = -c.DataManipulator.Statistics.InverseNormalDistribution(alpha);

            // When x is 0 or n, p(1 - p) is zero and the interval collapses to a single point.
            double p = (double)x / (double)n;

            lower = p - (z * Math.Sqrt(p * (1 - p) / n));
            upper = p + (z * Math.Sqrt(p * (1 - p) / n));

            // Bounds checking (this should never need to be done but is being redundant.. just in case.)
            if (lower < 0.0)
            {
                lower = 0;
            }

            if (upper > 1)
            {
                upper = 1;
            }
        }

        /// <summary>
        /// Calculates the adjusted Wald confidence interval.
        /// </summary>
        /// <param name="lower">Returns the lower limit of the confidence interval</param>
        /// <param name="upper">Returns the upper limit of the confidence interval</param>
        /// <param name="numberOfPassOrFails">Number of pass or fail tests that have been run in the chamber testing</param>
        /// <param name="totalSamples">The total number of samples pass or failed during the chamber testing</param>
        /// <param name="confidencePercent">The confidence percentage you want for the product</param>
        public static void GetAdjustedWald(out double lower, out double upper, int numberOfPassOrFails, int totalSamples, double confidencePercent)
        {
            int x = numberOfPassOrFails;
            int n = totalSamples;

            if (x > n)
            {
                throw new ArgumentException("Value for x cannot be less than value for n", x.ToString());
            }

            if ((confidencePercent <= 0.0) || (confidencePercent >= 1.0))
            {
                throw new ArgumentException("The confidencePercent variable does not meet rule of 0 < confidence percent < 1", confidencePercent.ToString());
            }

            if (x < 0)
            {
                throw new ArgumentException("Value for x cannot be less than 0", x.ToString());
            }

            // We use a dummy chart provider to provide access to the 
            // DataManipulator object.
            Chart c = new Chart();

            // Calculate alpha
            double alpha = 100.0 - confidencePercent * 100.0;
            alpha = alpha / 200.0;
            double z = -c.DataManipulator.Statistics.InverseNormalDistribution(alpha);


            // Example at 95%: z of about 1.96 gives xTilde = x + 1.92 and nTilde = n + 3.84. The
            // standard error below divides by nTilde.
            double xTilde = x + Math.Pow(z, 2) / 2.0;
            double nTilde = n + Math.Pow(z, 2);
            double pTilde = xTilde / nTilde;

            lower = pTilde - (z * Math.Sqrt(pTilde * (1 - pTilde) / nTilde));
            upper = pTilde + (z * Math.Sqrt(pTilde * (1 - pTilde) / nTilde));

            // Bounds checking (this should never need to be done but is being redundant.. just in case.)
            if (lower < 0.0)
            {
                lower = 0;
            }

            if (upper > 1)
            {
                upper = 1;
            }
        }
    }
}
