/*
 * Naive forecaster that repeats a stored pattern of recent training values, one value long or a
 * full period long when the period is obeyed and above 1. The constructor keeps the training
 * series and its pattern, and sets a competition score from in-sample lag errors. Forecast passes
 * new data through the preprocessor, cycles the pattern out to the horizon and reverts the
 * filters. CustomPostSelection fills per-horizon MAE, MASE, MAPE and LOO scores, using the static
 * lag-error helpers in the non-seasonal case, and then drops the training series.
 */
using System.Collections.Generic;
using System;
using BeamCommon;
using System.Linq;
using Extreme.Mathematics;
using System.Runtime.Serialization;
using Extreme.Statistics;

namespace BeamForecasting2.Smooth.Models
{
    [Serializable]
    class Naive : Model
    {
	    public bool IsSeasonal
	    {
		    get { return obeyPeriod && Period > 1; }
	    }

	    /// <summary>
	    /// Entry i is the mean absolute difference between values i+1 steps apart. Horizons past
	    /// n-1 are extrapolated as mae0 times the square root of the extra step, capped at the mean
	    /// absolute deviation and never below the last computed entry. Example: Y=[1,3,2] with k=3
	    /// gives lags 1.5 and 1, then min(1.5, 0.67) is raised to 1, so the result is [1.5, 1, 1].
	    /// </summary>
	    public static IEnumerable<double> GetMae(IEnumerable<double> Y, int k)
	    {
            int n = Y.Count();
            if (n <= 1)
            {
                return Enumerable.Repeat(double.NaN, k);
            }

            double average = Y.Average();
            double meandev = Y.Select(val => Math.Abs(val - average)).Average();

            int actualK = Math.Min(k, n - 1);

            var MAEtrain = Enumerable.Repeat(0, actualK).Select((a, i) => Y.Skip(i + 1).Zip(Y, (v1, v2) => Math.Abs(v1 - v2)).Average());

            double mae0 = MAEtrain.First();
            double last = actualK > 0 ? MAEtrain.Last() : double.NegativeInfinity;
            return MAEtrain.Concat(
                Enumerable
                    .Repeat(1.0, k - actualK)
                    .Select((val, idx) => Math.Max(Math.Min(mae0 * Math.Sqrt(idx + 1), meandev), last))
                    );
        }

        /// <summary>
        /// For lag i+1 the later value acts as the forecast and the earlier one as the actual.
        /// Pairs with a zero actual are dropped, and a lag with none left gives NaN. Horizons
        /// beyond n-1 are NaN, and the Max with 0 keeps the count valid for an empty series.
        /// </summary>
        public static IEnumerable<double> GetMape(IEnumerable<double> Y, int k)
        {
            int n = Y.Count();
            int actualK = Math.Max(0, Math.Min(k, n - 1));

            var mapes = Enumerable
                .Repeat(0, actualK)
                .Select(
                    (a, i) => Y.Skip(i + 1).
                        Zip(
                            Y,
                            (fcst, real) => real != 0 ? Math.Abs((real - fcst) / (real)) : double.NaN)
                        .Where(v => !double.IsNaN(v))
                        .DefaultIfEmpty(double.NaN)
                        .Average());
            return mapes.Concat(Enumerable.Repeat(double.NaN, k - actualK));
        }
        /// <summary>
        /// Uses the same lag scheme as GetMae with squared differences, extrapolated by the square
        /// root of the step, capped at the series variance and floored at the last lag value.
        /// </summary>
        public static IEnumerable<double> GetLoo(IEnumerable<double> Y, int k)
        {
            int n = Y.Count();
            int actualK = Math.Min(k, n - 1);

            if (n <= 1)
            {
                return Enumerable.Repeat(double.NaN, k);
            }

            double var = Stats.Variance(Y);
            var LOOtrain =
                Enumerable.Repeat(0, actualK).Select(
                    (a, i) => 
                        Y.Skip(i + 1).
                        Zip(Y, (v1, v2) => (v1 - v2) * (v1 - v2)).Average());

            double loo0 = LOOtrain.First();
            double last = LOOtrain.Last();
            return LOOtrain.Concat(Enumerable
                .Repeat(1, k - actualK)
                .Select((val, idx) => Math.Max(Math.Min(Math.Sqrt(idx + 1) * loo0, var), last))
                );
        }

	    internal IEnumerable<double> YData
	    {
		    get { return Y; }
	    }

        private IEnumerable<double> RepeatingHistory;
        private int length;
        private bool obeyPeriod;
        private IEnumerable<double> Y;

        /// <summary>
        /// The competition score is the mean squared difference between values ActualSampling steps
        /// apart, lowered by boostRate standard errors when boost is set. A series no longer than
        /// one period has no such pairs and only raises the NO_ERROR_DATA warning.
        /// </summary>
        internal Naive(DataPreprocess preprocessor, IEnumerable<double> training, int sampling, int ahead, bool obeysampling, bool positive, bool boost = false, double boostRate = 0)
            : base(preprocessor, null, ahead, sampling, positive)
        {
            this.obeyPeriod = obeysampling;
                this.Y = training;
            this.length = training.Count();
            this.RepeatingHistory = training.Last(ActualSampling());
            if (length > ActualSampling())
            {
                var errors = training.Skip(ActualSampling()).Zip(training, (a, b) => (a - b) * (a - b));
                double boostTerm = errors.Average();
                if (boost)
                {
                    boostTerm -= boostRate * Stats.StandardDeviation(errors) / Math.Sqrt(length);
                }
                SetCompetitionLoo(boostTerm);
            }
            else
            {
                // FAIL
                warnings |= (uint)WarningCodes.NO_ERROR_DATA;
            }
        }

        /// <summary>
        /// Returning 1 makes every method use lag-one differences; otherwise the model works season
        /// to season.
        /// </summary>
        private int ActualSampling()
        {
            if(!obeyPeriod)
            {
                return 1;
            }
            return Period;
        }

        public override IEnumerable<bool> Outliers()
        {
            return Enumerable.Repeat(false, length);
        }

        internal override void Freeze()
        {
        }

        /// <summary>
        /// PrepareY stores the filter history that the one-argument RevertY then uses, so these
        /// calls must stay in this order. The prepared values are appended to the stored pattern,
        /// cut back to the pattern's original count, and LoopTake stretches that to Ahead values.
        /// </summary>
        public override ForecastSeries Forecast(IEnumerable<ICovariate> X, IEnumerable<double> Y, double confidence)
        {
            Y = Y ?? Enumerable.Empty<double>();
            Y = preprocess.PrepareY(Y);
            int origCount = RepeatingHistory.Count();
            var rep = RepeatingHistory.Concat(Y).Last(origCount);
            rep = rep.LoopTake(Ahead);
            var result =
                preprocess.RevertY(rep);
            // Clamping happens after reverting, on the original scale.
            if (ForcePositive)
                result = result.Select(val => Math.Max(0, val));
            return InitSeries(result, Ahead, confidence);
        }

        protected override void StoreAE()
        {
            // Absolute errors of predicting each value by the one ActualSampling steps earlier.
            AE = Y.Skip(ActualSampling()).Zip(Y, (a, b) => Math.Abs(a - b)).ToArray();
        }

        protected override void CustomPostSelection(IEnumerable<double> originalY, IEnumerable<IEnumerable<double>> originalX)
        {
            double[] MAEtest = GetMae(Y, Ahead).ToArray();
            StoreAE();
            int actualSampling = ActualSampling();
            /* Every sampling is 1, which means that there's no seasonality involved */
            if (actualSampling == 1)
            {
                // In the non-seasonal case MASE is 1 at every horizon, because these lag errors
                // are themselves the scaling baseline. A series of MIN_ERROR_DATA values or fewer
                // gives NaN everywhere.
                if (Y.Count() <= MIN_ERROR_DATA)
                {
                    // Too small
                    SetMase(Enumerable.Repeat(double.NaN, Ahead));
                    SetMae(Enumerable.Repeat(double.NaN, Ahead));
                    SetMape(Enumerable.Repeat(double.NaN, Ahead));
                    SetLoo(Enumerable.Repeat(double.NaN, Ahead));
                }
                else
                {
                    SetMae(MAEtest);
                    SetLoo(GetLoo(Y, Ahead));
                    SetMase(Enumerable.Repeat(1.0, Ahead));
                    SetMape(GetMape(Y, Ahead));
                }
            }
            else
            {
                int i = 0;
                // Seasonal scores are only set for horizons below one period, and MASE divides the
                // seasonal MAE by the lag-one MAE at that horizon. Example: a period of 12 with
                // Ahead 18 fills horizons 0 to 11 and leaves 12 to 17 NaN. With too little data i
                // stays 0, so every horizon is NaN. MAPE also needs at least MIN_ERROR_DATA
                // nonzero bases.
                if (Y.Count() - actualSampling >= MIN_ERROR_DATA)
                {
                    var singleErrors = Y.Skip(actualSampling).Zip(Y, (a, b) => a - b);
                    var mapeErrors = Y.Skip(actualSampling).Zip(Y, (a, b) => b != 0 ? Math.Abs((a - b) / b) : double.NaN).Where(a => !double.IsNaN(a));
                    var errors = singleErrors.Select(a => Math.Abs(a));
                    double testLoo = singleErrors.Select(a => a * a).Average();

                    double meanTest = errors.Average();
                    double meanMAPE = mapeErrors.Count() >= MIN_ERROR_DATA ? mapeErrors.Average() : double.NaN;

                    for (i = 0; i < Math.Min(actualSampling, Ahead); i++)
                    {
                        SetMase(i, meanTest / MAEtest[i]);
                        SetMae(i, meanTest);
                        SetMape(i, meanMAPE);
                        SetLoo(i, testLoo);
                    }
                }
                for (int j = i; j < Ahead; j++)
                {
                    SetMase(j, double.NaN);
                    SetMae(j, double.NaN);
                    SetMape(j, double.NaN);
                    SetLoo(j, double.NaN);
                }
            }
            // Drops the training series once the scores exist, so YData returns null from here on.
            Y = null;
        }

        public override string ToString()
        {
            return base.ToString() + ActualSampling();
        }

	    protected override void ComputeOutliers()
	    {
	    }

	    protected override string CustomModelInfo()
	    {
		    if(ActualSampling() <= 1)
		    {
			    return base.CustomModelInfo();
		    }
		    return "Seasonal";
	    }

        public Naive() : base() { }

        /// <summary>
        /// Y is not restored, so a deserialized model has only the pattern, length and period flag
        /// beyond the base state.
        /// </summary>
        protected Naive(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            RepeatingHistory = (IEnumerable<double>)info.GetValue("RepeatingHistory", typeof(IEnumerable<double>));
            length = info.GetInt32("length");
            obeyPeriod = info.GetBoolean("obeyPeriod");
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // ToList writes the stored values rather than a query over them.
            info.AddValue("RepeatingHistory", RepeatingHistory.ToList(), typeof(IEnumerable<double>));
            info.AddValue("length", length);
            info.AddValue("obeyPeriod", obeyPeriod);
        }

        public int Length()
        {
            return length;
        }
    }
}
