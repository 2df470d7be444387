/*
 * Truncated-normal helpers. qtnorm inverts ptnorm by root finding, and ptnorm rescales the plain
 * normal function pnorm over the lower..upper range.
 */
using System;
using Extreme.Statistics.Distributions;

namespace BeamForecasting2.Intermittent {
    class Distributions {
        /// <summary>
        /// p of exactly 1 returns upper and exactly 0 returns lower. A p outside [0,1], or lower
        /// above upper, returns 0, and a zero sd returns NaN.
        /// </summary>
        public static double qtnorm(double p, double mean = 0, double sd = 1, double lower = 0, double upper = double.PositiveInfinity) {
            if (sd == 0)
                return double.NaN;

            double q = 0;

            if (p == 1)
                q = upper;

            if (p == 0)
                q = lower;

            double u = q;

            Func<double, double> f = (s) => ptnorm(s, mean, sd, lower, double.PositiveInfinity) - p;

            if (p > 0 && p < 1 && lower <= upper) {

                // Widens the bracket until f changes sign. The first pass turns [-1,1] into
                // [-2,2.5], because d[1] is widened using the already moved d[0].
                double[] d = new double[] { -1, 1 };

                while (f(d[0]) * f(d[1]) >= 0) {
                    d[0] = d[0] - .5 * (d[1] - d[0]);
                    d[1] = d[1] + .5 * (d[1] - d[0]);
                }

                try {
                    u = Extreme.Mathematics.FunctionMath.FindZero(f, d[0], d[1]);
                } catch (Exception) {
                    // A failure inside the zero finder becomes NaN instead of an exception.
                    u = double.NaN;
                }
            }
            q = u;

            return q;
        }

        static double ptnorm(double q, double mean = 0, double sd = 1, double lower = double.NegativeInfinity, double upper = double.PositiveInfinity) {

            double p = 0;

            // Below lower p stays 0 and above upper it is 1. In range, the mass from lower to q is
            // divided by the mass from lower to upper.
            if (q > upper)
                p = 1;

            bool satCondition = q >= lower && q <= upper;

            if (satCondition) {

                double den = pnorm(upper, mean, sd) - pnorm(lower, mean, sd);
                double num = pnorm(q, mean, sd) - pnorm(lower, mean, sd);

                p = num / den;
            }

            return p;
        }

        static double pnorm(double x, double mean, double sd) {

            if (double.IsPositiveInfinity(x))
                return 1;
            if (double.IsNegativeInfinity(x))
                return 0;

            if (sd == 0)
                return x >= mean ? 1 : 0;

            return new NormalDistribution(mean, sd).DistributionFunction(x);
        }
    }
}
