// Stand-in for the Extreme Optimization library (Extreme.Statistics.Distributions), on MathNet.Numerics.
using MathNet.Numerics.Distributions;

namespace Extreme.Statistics.Distributions
{
    public class NormalDistribution
    {
        private readonly double mean;
        private readonly double standardDeviation;

        public NormalDistribution(double mean, double standardDeviation)
        {
            this.mean = mean;
            this.standardDeviation = standardDeviation;
        }

        public double DistributionFunction(double x) => Normal.CDF(mean, standardDeviation, x);

        public static double InverseDistributionFunction(double probability, double mean, double standardDeviation)
            => Normal.InvCDF(mean, standardDeviation, probability);
    }
}
