using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamCommon
{
    public static class Tests
    {
        /// <summary>
        /// The KPSS statistic of level stationarity, with the long-run variance by Newey-West
        /// (Bartlett weights, lag trunc(4·(n/100)^¼)). NaN for fewer than 3 points or no variance.
        /// </summary>
        public static double KPSS(IEnumerable<double> series)
        {
            double[] y = series.ToArray();
            int n = y.Length;
            if (n < 3 || y.Min() == y.Max())
                return double.NaN;

            double mean = y.Average();
            double[] e = y.Select(v => v - mean).ToArray();
            double partialSum = 0, eta = 0;
            foreach (double v in e)
            {
                partialSum += v;
                eta += partialSum * partialSum;
            }

            int lags = (int)(4 * Math.Pow(n / 100.0, 0.25));
            double variance = e.Sum(v => v * v) / n;
            for (int s = 1; s <= lags; s++)
            {
                double covariance = 0;
                for (int t = s; t < n; t++)
                    covariance += e[t] * e[t - s];
                variance += 2 * (1 - s / (lags + 1.0)) * covariance / n;
            }
            return eta / ((double)n * n * variance);
        }
    }
}
