/*
 * Lets one object serve as either a series or a covariate in tests, and builds synthetic data from
 * a trend, a 12-step sine cycle and seeded Gaussian noise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamCommon;

namespace BeamForecastingTests
{
    /// <summary>The caller's part: a series handed to the library, and the series the tests make.</summary>
    class TestSeries : ITimeSeries, ICovariate
    {
        public IEnumerable<double> Observations { get; set; }
        public SamplingEnum Sampling { get; set; } = SamplingEnum.MONTHLY;
        public IEnumerable<ICovariate> Covariates { get; set; }
        public bool PositiveForecasts { get; set; } = true;
        public LabelingTS.Labels TsLabel { get; set; }
        /// <summary>
        /// Gathers every index passed to AddOutlier, in call order and with duplicates kept.
        /// </summary>
        public List<int> ReportedOutliers { get; } = new List<int>();

        public IEnumerable<double> X { get; set; }
        public bool Locked { get; set; }
        public int Lag { get; set; }

        /// <summary>
        /// Only the indexes are recorded; d and D do not affect the list.
        /// </summary>
        public void AddOutlier(IEnumerable<int> indexes, int d, int D) => ReportedOutliers.AddRange(indexes);

        /// <summary>level + slope·t + amplitude·sin(2πt/12) + N(0, noise), seeded.</summary>
        public static double[] Make(int n, double level, double slope, double amplitude, double noise, int seed = 1)
        {
            // The same seed always gives the same series.
            var random = new Random(seed);
            // Box–Muller transform: 1 − NextDouble lies in (0, 1], so the log never sees zero. At
            // t = 3 the sine term equals the full amplitude.
            return Enumerable.Range(0, n).Select(t => level + slope * t + amplitude * Math.Sin(2 * Math.PI * t / 12)
                + noise * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble())).ToArray();
        }
    }
}
