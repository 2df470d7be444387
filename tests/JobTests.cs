/*
 * Trains and queries the forecasting library only through its public builders, factory and models,
 * each test building a TestSeries, training it through the Train helper and checking the forecast,
 * its bands, warnings or coded model info against values worked out by hand or from the input.
 * Train must run Init before Train on a builder, because a builder trains only the series and
 * horizon it was given. The tests also cover picking the builder from the series label or a forced
 * model, updating a model with new observations, saving and loading a model as bytes, exporting a
 * candidate as CSV, reading a model configuration as text and simulating an order policy.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BeamCommon;
using BeamForecasting2;
using BeamForecasting2.Discontinued;
using BeamForecasting2.Intermittent;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.Models;
using Extreme.Statistics;
using Extreme.Statistics.Distributions;
using Xunit;

namespace BeamForecastingTests
{
    /// <summary>One test for each thing the library offers, through its public calls.</summary>
    public class JobTests
    {
        /// <summary>
        /// The 60-point series that most tests share and that Spiked copies; the tests below treat
        /// its last 12 values as one season.
        /// </summary>
        static readonly double[] Monthly = TestSeries.Make(60, 100, 1, 10, 2);

        /// <summary>
        /// The horizon is 6 unless a test asks for more; the builder is always initialised with the
        /// series before it is trained, and the trained model is returned.
        /// </summary>
        internal static IModel Train(IModelBuilder builder, TestSeries series, int ahead = 6)
        {
            builder.Init(series, ahead);
            return builder.Train();
        }

        [Fact]
        public void FactoryPicksTheBuilder()
        {
            var series = new TestSeries { Observations = Monthly };
            // Pick sets the label on the one shared series, so each call sees any change made
            // before it, including the covariate set further down.
            IModelBuilder Pick(LabelingTS.Labels label, IData.ModelsEnum forced = IData.ModelsEnum.None)
            {
                series.TsLabel = label;
                return ModelBuilderFactory.GetModelBuilder(new IData.TimeSeriesContainer { ForcedModel = forced }, series);
            }

            // With no forced model, the label alone picks the builder: discontinued gives the zero
            // builder, intermittent and smooth their own builders.
            Assert.IsType<ZeroBuilder>(Pick(LabelingTS.Labels.discontinued));
            Assert.IsType<BeamForecasting2.Intermittent.ModelBuilder>(Pick(LabelingTS.Labels.intermittent));
            Assert.IsType<BeamForecasting2.Smooth.ModelBuilder>(Pick(LabelingTS.Labels.smooth));
            // A forced Smooth model takes precedence over the intermittent label.
            Assert.IsType<BeamForecasting2.Smooth.ModelBuilder>(Pick(LabelingTS.Labels.intermittent, IData.ModelsEnum.Smooth));
            // Forced Naive or SeasonalNaive models take precedence over the discontinued label,
            // and the trained models are told apart by their info codes, 0 and 1.
            Assert.Equal(0, ModelInfo.GetModelInfo(Train(Pick(LabelingTS.Labels.discontinued, IData.ModelsEnum.Naive), series)));
            Assert.Equal(1, ModelInfo.GetModelInfo(Train(Pick(LabelingTS.Labels.discontinued, IData.ModelsEnum.SeasonalNaive), series)));
            // From here on the series has a covariate, and even the discontinued label then leads
            // to the smooth builder.
            series.Covariates = new[] { new TestSeries { X = Monthly } };
            Assert.IsType<BeamForecasting2.Smooth.ModelBuilder>(Pick(LabelingTS.Labels.discontinued));
        }

        [Fact]
        public void SmoothForecastsTheContinuationAndReportsASpike()
        {
            var model = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = Monthly });
            var forecast = model.Forecast();
            // The same generator run for 66 points with 0 as its last argument; its last 6 points
            // are the true continuation, and each forecast must lie within 6 of it.
            var continuation = TestSeries.Make(66, 100, 1, 10, 0).Skip(60);
            Assert.All(forecast.Forecasted.Zip(continuation), p => Assert.InRange(p.First - p.Second, -6, 6));
            // Every value of the upper band, MASE and MAE must be a finite positive number, so
            // none of them may be zero or NaN.
            Assert.All(forecast.UpperConfidence.Concat(forecast.MASE).Concat(forecast.MAE), v => Assert.True(double.IsFinite(v) && v > 0));

            // Position 50 is raised by 15; training must report that index to the series and flag
            // it in the model's own outlier list.
            var series = new TestSeries { Observations = Spiked(15) };
            model = Train(new BeamForecasting2.Smooth.ModelBuilder(), series);
            Assert.IsType<LinearModelMultiLoo>(model);
            Assert.Contains(50, series.ReportedOutliers);
            Assert.True(model.Outliers().ElementAt(50));
        }

        internal static double[] Spiked(double size)
        {
            var spiked = (double[])Monthly.Clone();
            spiked[50] += size;
            return spiked;
        }

        [Fact]
        public void CovariateDrivesTheForecast()
        {
            var random = new Random(5);
            // Draws 66 covariate values, 60 for training and 6 for the forecast horizon.
            double[] x = Enumerable.Range(0, 66).Select(_ => random.NextDouble() * 10).ToArray();
            double[] y = x.Take(60).Select(v => 20 + 3 * v + random.NextDouble()).ToArray();
            var series = new TestSeries { Observations = y, Covariates = new[] { new TestSeries { X = x } } };
            // A null container means no forced model, so the builder comes from the series alone.
            var model = Train(ModelBuilderFactory.GetModelBuilder(null, series), series);

            Assert.Equal(new[] { true }, ModelInfo.ActiveExternalCovariates(model));
            // The covariate's 6 future values are passed in with no new observations; the
            // covariate must end up active in the model.
            var forecast = model.Forecast(new[] { new TestSeries { X = x.Skip(60).ToArray() } }, Enumerable.Empty<double>());
            Assert.All(forecast.Forecasted.Zip(x.Skip(60)), p => Assert.InRange(p.First - (20.5 + 3 * p.Second), -0.5, 0.5));
        }

        [Fact]
        public void NaiveRepeatsTheLastValueAndSeasonalNaiveTheLastPeriod()
        {
            var series = new TestSeries { Observations = Monthly };
            // Naive.ModelBuilder(true) repeats the last observation on every one of the 14 steps.
            Assert.All(Train(new BeamForecasting2.Naive.ModelBuilder(true), series, 14).Forecast().Forecasted, v => Assert.Equal(Monthly[^1], v));
            var lastPeriod = Monthly.Skip(48);
            // With false, the builder repeats the last 12 values in turn, so 14 steps give those
            // 12 and then their first 2 again.
            Assert.Equal(lastPeriod.Concat(lastPeriod.Take(2)), Train(new BeamForecasting2.Naive.ModelBuilder(false), series, 14).Forecast().Forecasted);
        }

        [Fact]
        public void SbaForecastsTheSmoothedDemandOverTheSmoothedInterval()
        {
            var series = new TestSeries { Observations = new double[] { 0, 2, 0, 0, 4 }, TsLabel = LabelingTS.Labels.intermittent };
            var forecast = Train(ModelBuilderFactory.GetModelBuilder(null, series), series, 3).Forecast();

            // By hand, α = 0.25, from the first demand (2, 0, 0, 4): demand 0.25·4 + 0.75·2 = 2.5,
            // interval 0.25·3 + 0.75·1 = 1.5, Croston 2.5 / (0.25·1 + 0.75·1.5), SBA (1 - α/2)·Croston.
            double expected = 0.875 * 2.5 / (0.25 + 0.75 * 1.5);
            Assert.All(forecast.Forecasted, v => Assert.Equal(expected, v, 12));
            Assert.Equal(forecast.Forecasted, forecast.LowerConfidence);
            // The upper width is the 95% quantile of the normal around the forecast truncated at 0
            // (sd of 2, 0, 0, 4), less the forecast.
            var normal = new NormalDistribution(expected, Math.Sqrt(11.0 / 3));
            double below = normal.DistributionFunction(0);
            Assert.All(forecast.UpperConfidence, w => Assert.Equal(0.95, (normal.DistributionFunction(expected + w) - below) / (1 - below), 6));

            // The model made with no arguments takes the same defaults (α = 0.25, positive forecasts).
            var plain = new SBAModel();
            // The same series without its leading zero, trained directly; both ways must give the
            // same forecast and lower band.
            plain.Train(3, new double[] { 2, 0, 0, 4 });
            Assert.Equal(forecast.Forecasted, plain.Forecast().Forecasted);
            Assert.Equal(forecast.LowerConfidence, plain.Forecast().LowerConfidence);

            // Past the simulated 10 steps the MSE grows, at most to the series' variance, which the
            // simulated MSE passes here.
            double[] demand = Enumerable.Range(0, 35).Select(t => t % 3 == 0 ? 4.0 + 2 * (t % 4) : 0).ToArray();
            // The demand runs 4, 0, 0, 10, 0, 0, 8, 0, 0, 6, 0, 0, 4 and so on (t % 3 == 0 gives 4
            // + 2·(t % 4)), trained for 12 steps ahead.
            plain.Train(12, demand);
            // Each MSE from step 11 on must equal the sample variance of the whole demand series.
            Assert.All(plain.MSE.Skip(10), mse => Assert.Equal(Stats.Variance(demand), mse, 12));
        }

        [Fact]
        public void DiscontinuedForecastsZeros()
        {
            var model = Train(new ZeroBuilder(), new TestSeries { Observations = Monthly });
            // A zero model gives one 0 for each of the 6 steps.
            Assert.Equal(new double[6], model.Forecast().Forecasted);
        }

        [Fact]
        public void NewObservationsMoveTheForecastWithoutRetraining()
        {
            var model = Train(new BeamForecasting2.Smooth.ModelBuilder(), new TestSeries { Observations = Monthly });
            double[] forecast = model.Forecast().Forecasted.ToArray();
            // Feeding the model its own first two forecasts as observations leaves nothing to
            // correct, so its next four forecasts must match steps 3 to 6 of the first forecast,
            // to 9 decimals.
            Assert.Equal(forecast.Skip(2).Select(v => Math.Round(v, 9)), model.Forecast(forecast.Take(2)).Forecasted.Take(4).Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void ALoadedModelAnswersAsTheTrainedOne()
        {
            var series = new TestSeries { Observations = Monthly };
            var intermittent = new TestSeries { Observations = new double[] { 0, 2, 0, 0, 4 } };
            foreach (var model in new[] {
                Train(new BeamForecasting2.Naive.ModelBuilder(false), series, 14),
                Train(new BeamForecasting2.Smooth.ModelBuilder(), series, 12),
                Train(new BeamForecasting2.Intermittent.ModelBuilder(), intermittent, 3) })
            {
                // Each model, whether naive, smooth or intermittent, is saved and loaded; the
                // loaded one must match the original in forecast, warnings, MSE and info code.
                var loaded = BinarySerialization.Deserialize(BinarySerialization.Serialize(model));
                Assert.Equal(model.Forecast().Forecasted, loaded.Forecast().Forecasted);
                Assert.Equal(model.Warnings, loaded.Warnings);
                Assert.Equal(model.MSE, loaded.MSE);
                Assert.Equal(ModelInfo.GetModelInfo(model), ModelInfo.GetModelInfo(loaded));
            }

            // Bytes that hold another type than a model's are refused, not loaded.
            using var stream = new MemoryStream();
#pragma warning disable SYSLIB0011 // the bytes a caller's own BinaryFormatter writes
            // Writes a Version object, which is serializable but is not a model.
            new BinaryFormatter().Serialize(stream, new Version(1, 2));
#pragma warning restore SYSLIB0011
            // Loading those bytes must throw a SerializationException, not return an object.
            Assert.Throws<SerializationException>(() => BinarySerialization.Deserialize(stream.ToArray()));
        }

        [Fact]
        public void ModelInfoCodesTheModel()
        {
            var series = new TestSeries { Observations = Monthly };
            var builder = new BeamForecasting2.Smooth.ModelBuilder();
            builder.Init(series, 6);
            // Diff is set after Init, so the forced single difference is the one the training
            // uses.
            builder.Diff = SimpleDiff.ONCE;
            // The expected code is 2 + 8 + 32 = 42; the test pins only the bits, not what each one
            // stands for.
            Assert.Equal(2 | 1 << 3 | 1 << 5, ModelInfo.GetModelInfo(builder.Train()));
            Assert.Equal(1, ModelInfo.GetModelInfo(Train(new BeamForecasting2.Naive.ModelBuilder(false), series)));
            // The intermittent builder gives code 3 even on this smooth series, so the code
            // follows the builder and not the label.
            Assert.Equal(3, ModelInfo.GetModelInfo(Train(new BeamForecasting2.Intermittent.ModelBuilder(), series)));
        }

        [Fact]
        public void ToCsvGivesACandidatesData()
        {
            var builder = new BeamForecasting2.Smooth.ModelBuilder();
            Train(builder, new TestSeries { Observations = Monthly });
            // ToCSV must follow Train on the same builder; candidate 1's text is split into lines,
            // the first holding the dependent values.
            string[] lines = builder.ToCSV(1).Split(Environment.NewLine);
            double[] dependent = lines[0].Split(',').Select(double.Parse).ToArray();

            // Differences at lag 12 (value minus value a year earlier); the CSV's dependent line
            // must equal their last values.
            var seasonalDifferences = Monthly.Skip(12).Zip(Monthly, (a, b) => a - b);
            Assert.Equal(seasonalDifferences.TakeLast(dependent.Length), dependent);
            // A blank line separates the dependent line from the independent ones, and each
            // non-blank line after it must have as many values as the dependent line.
            Assert.Equal("", lines[1]);
            Assert.All(lines.Skip(2).Where(line => line != ""), line => Assert.Equal(dependent.Length, line.Split(',').Length));
        }

        [Fact]
        public void ModelConfigReadsAsText()
        {
            var config = new ModelConfig { d = 1, D = 1, ModelType = typeof(LinearModelMultiLoo), intercept = true, ar = new[] { 1, 2 }, sar = new[] { 12 }, ModelData = "x" };
            // The text begins with D and d, then the type name; inside the brackets come the
            // intercept as 1, the AR lags, the seasonal lags and the model data.
            Assert.Equal("D1d1LinearModelMultiLoo(1;AR:1,2; SAR:12;x)", config.ToString());
            // A config with only a type gives its name and empty brackets.
            Assert.Equal("Naive()", new ModelConfig { ModelType = typeof(BeamForecasting2.Smooth.Models.Naive) }.ToString());
        }

        [Fact]
        public void StockControlSimulatesAnOrderPolicy()
        {
            // Forecasts equal to the demand leave no error, so an order tops up to 2 periods of forecast
            // (L + 1), in lots of 5, arriving L = 1 period later:
            // t  demand  served  stock  pipeline  ordered
            // 0    2       -       4       0         0
            // 1    3       3       1       0         5
            // 2    4       1       0       5         5
            // 3    5       5       0       5         5
            // 4    1       1       4       5         0
            var stock = new StockControl();
            double[] demand = { 2, 3, 4, 5, 1 };
            stock.simulate(4, 1, 5, 0.95, new double[] { 2 }, demand, demand, 0.5);
            // The stock column of the table sums to 9 over its 5 periods, the numerator of the
            // expected cost mean.
            Assert.Equal(9 / 5.0, stock.CostMean, 12);
            Assert.Equal(12 / 15.0, stock.CslMean, 12);
        }
    }
}
