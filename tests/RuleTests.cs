/*
 * Tests the steps that the smooth forecasting rests on, through the building blocks directly and
 * through the smooth builder. Differencing is chosen by KPSS and undone by Reverse. Elimination
 * strategies drop a regressor, sine and cosine columns are built for chosen harmonics, and the
 * candidate pool keeps its order. Further tests cover outliers, the stability test, short, zero or
 * padded series, bad covariates and a yearly trend. Train and Spiked are reused from JobTests
 * through the static using, so the spiked series is JobTests' copy of the shared monthly series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamCommon;
using BeamForecasting2;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.CovariateGenerator;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth.ParameterElimination;
using BeamForecasting2.Smooth.Preprocess;
using Extreme.Statistics;
using Xunit;
using static BeamForecastingTests.JobTests;

namespace BeamForecastingTests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Built with the same arguments as JobTests' private Monthly, so this series and Spiked
        /// start from the same values.
        /// </summary>
        static readonly double[] Monthly = TestSeries.Make(60, 100, 1, 10, 2);

        [Fact]
        public void KpssDifferencesARandomWalkButNotWhiteNoise()
        {
            // Noise is uniform on [-0.5, 0.5); the walk is its running sum, 100 points long.
            var random = new Random(3);
            double[] noise = Enumerable.Range(0, 100).Select(_ => random.NextDouble() - 0.5).ToArray();
            double level = 0;
            double[] walk = noise.Select(e => level += e).ToArray();

            var diff = new Diff();
            // The walk must be differenced once and its first differences returned, with Order 1.
            Assert.Equal(walk.Skip(1).Zip(walk, (a, b) => a - b), diff.Initialize(walk, SimpleDiff.KPSS));
            Assert.Equal(1, diff.Order);
            // The noise must come back as the very same array, with Order 0.
            Assert.Same(noise, diff.Initialize(noise, SimpleDiff.KPSS));
            Assert.Equal(0, diff.Order);
        }

        [Fact]
        public void DifferencesAreUndoneByReverse()
        {
            // First (2, 1) differences twice at lag 1, then (1, 12) differences once at lag 12.
            foreach (var (order, distance) in new[] { (2, 1), (1, 12) })
            {
                var diff = new Diff();
                // Initialize sees only the first 54 values; Prepare then differences all 60, and
                // reversing the last 6 differenced values must give back values 55 to 60, rounded
                // to 9 decimals.
                diff.Initialize(Monthly.Take(54), order, distance);
                var next = diff.Reverse(diff.Prepare(Monthly).TakeLast(6));
                Assert.Equal(Monthly.Skip(54).Select(v => Math.Round(v, 9)), next.Select(v => Math.Round(v, 9)));
            }
        }

        [Fact]
        public void EliminationDropsTheWeakestUnlockedVariable()
        {
            var random = new Random(9);
            double[][] x = Enumerable.Range(0, 3).Select(_ => Enumerable.Range(0, 40).Select(_ => random.NextDouble()).ToArray()).ToArray();
            // Only x0 and x2 drive y, with weights 5 and 4 and noise below 0.1, so x1 (named "1")
            // has the smallest t value and the largest p value.
            double[] y = Enumerable.Range(0, 40).Select(t => 5 * x[0][t] + 4 * x[2][t] + 0.1 * random.NextDouble()).ToArray();
            // The regression has no intercept, so its three parameters are the variables named
            // "0", "1" and "2".
            var regression = new LinearRegressionModel(new NumericalVariable(y), x.Select((v, i) => new NumericalVariable(i.ToString(), v)).ToArray()) { NoIntercept = true };
            regression.Compute();
            string Loser(EliminationStrategy strategy, bool lockNoise = false)
            {
                // Each call initialises the strategy again, so the lock set in one call does not
                // carry over to the next.
                strategy.Initialize(y, x.Cast<IEnumerable<double>>().ToList());
                if (lockNoise)
                    strategy.Lock(1, 1);
                strategy.PostInit();
                return strategy.GetLoser(regression, new[] { true, true, true }).Name;
            }

            Assert.Equal("1", Loser(new MinStatistic()));
            Assert.Equal("1", Loser(new MaxPValue()));
            // Last picks "2", the last of the variables, even though x2 is a true driver.
            Assert.Equal("2", Loser(new Last()));
            // Once Lock(1, 1) has been called, MinStatistic must not return the noise variable.
            Assert.NotEqual("1", Loser(new MinStatistic(), true));
            // By correlation over all covariates, past the kept intercept (0): the noise (1) is the weakest.
            Assert.Equal("1", Loser(new CorrelationFull { KeepIntercept = true }));

            // Through the builder: a covariate of noise is dropped unless it is locked.
            double[] driver = Enumerable.Range(0, 66).Select(_ => random.NextDouble() * 10).ToArray();
            double[] noise = Enumerable.Range(0, 66).Select(_ => random.NextDouble() * 10).ToArray();
            // The covariates have 66 values, 60 for training and 6 for the horizon; the noise
            // covariate must be dropped when unlocked and kept when locked, while the driver stays
            // active in both runs.
            foreach (bool locked in new[] { false, true })
            {
                var series = new TestSeries
                {
                    Observations = driver.Take(60).Select(v => 20 + 3 * v + random.NextDouble()).ToArray(),
                    Covariates = new[] { new TestSeries { X = driver }, new TestSeries { X = noise, Locked = locked } }
                };
                Assert.Equal(new[] { true, locked }, ModelInfo.ActiveExternalCovariates(Train(new BeamForecasting2.Smooth.ModelBuilder(), series)));
            }
        }

        class CorrelationFull : EliminationStrategy
        {
            /// <summary>
            /// Makes the base class's full-correlation rule the loser choice, so the test can reach
            /// it.
            /// </summary>
            public override Variable GetLoser(LinearRegressionModel model, bool[] active) => GetCorrelationLoserFull(model, active);
        }

        [Fact]
        public void ThePoolKeepsCandidatesOfEqualLoo()
        {
            var pool = new ModelPool();
            // Two identical candidates that tie on their score.
            var first = new BeamForecasting2.Smooth.Models.Naive(new DataPreprocess(SamplingEnum.MONTHLY), Monthly, 12, 6, false, true);
            var second = new BeamForecasting2.Smooth.Models.Naive(new DataPreprocess(SamplingEnum.MONTHLY), Monthly, 12, 6, false, true);
            pool.Add(first);
            pool.Add(second);
            // When candidates tie, the pool must keep the order in which they were added, and
            // after removing the first the second comes first.
            Assert.Same(first, pool.First());
            pool.Remove(first);
            Assert.Same(second, pool.First());
        }

        [Fact]
        public void SinCosMakesTheColumnsOfTheChosenHarmonics()
        {
            var sincos = new SinCos();
            // Harmonics 1 and 3 give a sine and a cosine each, 4 columns.
            var columns = sincos.Initialize(Monthly, SamplingEnum.MONTHLY, new[] { 1, 3 }).ToList();
            Assert.Equal(4, sincos.Size);
            // Column 3 must be the cosine of harmonic 3 over a period of 12: for t = 4 that is
            // cos(2π·3·4/12) = cos(2π) = 1.
            Assert.Equal(Enumerable.Range(0, 60).Select(t => Math.Cos(2 * Math.PI * 3 * t / 12)), columns[3]);
            Assert.Equal(columns, sincos.Prepare(Monthly, null));
            // Generate with empty input and all four columns active must still give 4 columns.
            Assert.Equal(4, sincos.Generate(new double[0], null, Enumerable.Repeat(true, 4)).Count());
        }

        [Fact]
        public void AnOutlierIsLeftOutOfTheFit()
        {
            // The forecast repeats last year's value at step 3 (the spike's position + 12); the other
            // steps don't depend on the spike's size once its row is left out, and do when it is kept.
            foreach (bool outliers in new[] { true, false })
            {
                var forecasts = new[] { 15.0, 60 }.Select(size =>
                {
                    var series = new TestSeries { Observations = Spiked(size) };
                    var builder = new BeamForecasting2.Smooth.ModelBuilder();
                    builder.Init(series, 6);
                    builder.Outliers = outliers;
                    var model = builder.Train();
                    // Only when outlier handling is on must the series get a report and the model
                    // flag a position.
                    Assert.Equal(outliers, series.ReportedOutliers.Any());
                    Assert.Equal(outliers, model.Outliers().Any(o => o));
                    return model.Forecast().Forecasted.Where((v, i) => i != 2).Select(v => Math.Round(v, 6)).ToArray();
                }).ToArray();
                // When the spike's row is left out, sizes 15 and 60 must give the same forecasts
                // apart from step 3; when it is kept, they must differ.
                Assert.Equal(outliers, forecasts[0].SequenceEqual(forecasts[1]));
            }
        }

        [Fact]
        public void StabilityTestRejectsAnExplosiveAr()
        {
            var random = new Random(2);
            double[] y = new double[30];
            y[0] = 1;
            for (int t = 1; t < y.Length; t++)
                y[t] = 1.15 * y[t - 1] + random.NextDouble();
            foreach (bool test in new[] { false, true })
            {
                var builder = new BeamForecasting2.Smooth.ModelBuilder();
                builder.Init(new TestSeries { Observations = y, Sampling = SamplingEnum.YEARLY }, 3);
                builder.Diff = SimpleDiff.NEVER;
                builder.StabilityTest = test;
                var model = builder.Train() as LinearModelMultiLoo;
                // With the test on, the result must be some other model or a stable regression;
                // with it off, it must be a regression that IsStable calls unstable.
                Assert.Equal(test, model == null || model.IsStable());
            }
        }

        [Fact]
        public void ShortZeroAndLeadingZeroSeries()
        {
            // Five points yield a Naive model, warning bit 2 and the last value, 9, repeated.
            var model = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = new double[] { 5, 6, 7, 8, 9 } }, 3);
            Assert.IsType<BeamForecasting2.Smooth.Models.Naive>(model);
            Assert.Equal(2u, model.Warnings & 2);
            Assert.Equal(new double[] { 9, 9, 9 }, model.Forecast().Forecasted);

            // A series of 24 zeros yields a Zero model and warning bit 1.
            model = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = new double[24] }, 3);
            Assert.IsType<Zero>(model);
            Assert.Equal(1u, model.Warnings & 1);

            var plain = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = Monthly });
            // Twelve leading zeros must not change the forecast at all.
            var padded = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = new double[12].Concat(Monthly) });
            Assert.Equal(plain.Forecast().Forecasted, padded.Forecast().Forecasted);
        }

        [Fact]
        public void CovariateErrors()
        {
            var tooShort = new TestSeries { Observations = Monthly, Covariates = new[] { new TestSeries { X = Monthly } } };
            // A covariate with as many values as the observations, 60, has none for the 6 steps
            // ahead, so training throws.
            Assert.Throws<CovariatesDataException>(() => Train(new BeamForecasting2.Smooth.ModelBuilder(), tooShort));

            var series = new TestSeries { Observations = Monthly, Covariates = new[] { new TestSeries { X = TestSeries.Make(66, 0, 1, 0, 1) } } };
            var model = Train(new BeamForecasting2.Smooth.ModelBuilder(), series);
            // Training with a 66-value covariate succeeds, but forecasting without passing the
            // covariate's future values throws.
            Assert.Throws<CovariatesDataException>(() => model.Forecast());
        }

        [Fact]
        public void AYearlyTrendGetsARegression()
        {
            // A yearly series of 25 points rising by 7 a year; the model must be a regression on
            // first differences (d = 1, D = 0).
            double[] y = TestSeries.Make(25, 100, 7, 0, 2);
            var model = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = y, Sampling = SamplingEnum.YEARLY }, 3);

            var regression = Assert.IsType<LinearModelMultiLoo>(model);
            Assert.Equal((1, 0), (regression.Preprocess.d, regression.Preprocess.D));
            Assert.All(model.Forecast().Forecasted.Select((v, i) => v - (100 + 7 * (25 + i))), e => Assert.InRange(e, -6, 6));
        }
    }
}
