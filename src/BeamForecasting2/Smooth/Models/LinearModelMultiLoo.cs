/*
 * Wraps a fitted linear regression over lagged, seasonal and external covariates as a forecasting
 * model and measures its error per horizon. The constructor computes a competition leave-one-out
 * score. ComputeOutliers can then reweight the fit, and CustomPostSelection stores the
 * coefficients, fits one extra regression per horizon to estimate LOO, MAE, MASE and MAPE, and
 * projects horizons it cannot fit. After Freeze or deserialization only the stored coefficients
 * remain, and Forecast and IsStable run on them. The base Model holds the shared preprocess,
 * warnings and error arrays.
 */
using BeamCommon;
using BeamForecasting2.Smooth.CovariateGenerator;
using BeamForecasting2.Smooth.Preprocess;
using Extreme.Mathematics;
using Extreme.Mathematics.Curves;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Statistics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BeamForecasting2.Smooth.Models
{
    /// <summary>
    /// Serializable through GetObjectData and the private constructor, which keep only the
    /// coefficients, active flags, outlier indices, observation count and seasonal index.
    /// </summary>
    [Serializable]
    class LinearModelMultiLoo : Model
    {
        /// <summary>
        /// Null after Freeze or deserialization; members that read it then cannot run.
        /// </summary>
        LinearRegressionModel model;
        /// <summary>
        /// One flag per covariate slot built by the preprocessor; only slots set here get a
        /// coefficient in the regression.
        /// </summary>
        protected bool[] ActiveCovariates;

        /// <summary>
        /// Position of the seasonal-lag coefficient among the active coefficients, or -1 when no
        /// seasonal lag is used.
        /// </summary>
        int sar_index;

        int ar;

        /// <summary>
        /// Set from the fitted model in CustomPostSelection, so Forecast needs that call to have
        /// run.
        /// </summary>
        Vector parameters; // needed after freeze

        /// <summary>
        /// Indices into the internal observations whose weight ComputeOutliers set to zero.
        /// </summary>
        int[] outliers = new int[0];

        /// <summary>
        /// Count of valid dependent values at construction; sizes the outlier masks.
        /// </summary>
        int observations;

        internal LinearRegressionModel LinearModel
        {
            get
            {
                return model;
            }
        }

        /// <summary>
        /// For each external covariate, tells whether any slot of its block is active. Slots of the
        /// generators before ExternalCovariates are skipped first. Yields nothing when no generator
        /// is ExternalCovariates.
        /// </summary>
        public IEnumerable<bool> UsedX
        {
            get
            {
                int mark = 0;
                ExternalCovariates e = null;
                foreach (var generator in preprocess.Generators)
                {
                    if (generator is ExternalCovariates)
                    {
                        e = generator as ExternalCovariates;
                        break;
                    }
                    mark += generator.Size;
                }

                if (e == null)
                {
                    yield break;
                }

                for (int cov = 0; cov < e.GetCovariatesCount(); cov++)
                {
                    int size = e.GetSize(cov);
                    yield return this.ActiveCovariate.Skip(mark).Take(size).Any(a => a);
                    mark += size;
                }
            }
        }

        /// <summary>
        /// Returns the slot range of external covariate cov within the full covariate vector,
        /// counting the sizes of the generators before it plus its own offset. Without an
        /// ExternalCovariates generator, start is the total size and end is 0.
        /// </summary>
        public Range GetX(int cov)
        {
            int mark = 0;
            int until = 0;
            foreach (var generator in preprocess.Generators)
            {
                if (generator is ExternalCovariates)
                {
                    var e = generator as ExternalCovariates;
                    mark += e.GetOffset(cov);
                    until = mark + e.GetSize(cov);
                    break;
                }
                mark += generator.Size;
            }
            return new Range(mark, until);
        }

        /// <summary>
        /// When true, the horizon models in CustomPostSelection feed the seasonal regressor
        /// observed values instead of dropping rows for it.
        /// </summary>
        internal bool fixSAR = true;
        /// <summary>
        /// Takes a covariate slot and stores how many active slots precede it, so the value indexes
        /// the compacted coefficient vector. For example, flags [T,F,T,T] with value 3 give
        /// sar_index 2. A negative or inactive slot gives -1.
        /// </summary>
        public int SAR
        {
            set
            {
                if (value >= 0 && ActiveCovariate[value])
                {
                    sar_index = 0;
                    foreach (bool active in ActiveCovariate.Take(value))
                    {
                        if (active)
                        {
                            sar_index++;
                        }
                    }
                }
                else sar_index = -1;
            }
        }

        public int AR
        {
            get
            {
                return ar;
            }
            set
            {
                ar = value;
            }
        }

        /// <summary>
        /// Outlier cutoff in standard deviations; the constructor sets 6 for intermittent series
        /// and 3.5 otherwise.
        /// </summary>
        double error_multiplier = 3.5;

        /// <summary>
        /// RECOMPUTE has horizon errors recomputed with their own outlier cut; REUSE passes the
        /// fitted weights to the horizon models.
        /// </summary>
        ConfidenceOutlier confidenceWithWeights = ConfidenceOutlier.RECOMPUTE;

        /// <summary>
        /// Throws NoDataException when fewer than MIN_ERROR_DATA valid observations exist. Its
        /// closing call, with k = -1, only records the competition LOO, so the naive MAE argument
        /// is not used.
        /// </summary>
        internal LinearModelMultiLoo(LinearRegressionModel model, DataPreprocess preprocessor, bool[] active, int ahead, int period, bool positive, bool intermittent)
            : base(preprocessor, model.DependentVariable, ahead, period, positive)
        {
            this.model = model;
            observations = model.DependentVariable.CountValid;
            ActiveCovariates= active; 
            if (observations < MIN_ERROR_DATA) { throw new NoDataException(); }
            error_multiplier = intermittent ? 6 : 3.5;
            UpdateLooAndMase(-1, model, -1);
        }


        /// <summary>
        /// Builds the lag polynomial 1 - φ1·z - … - φp·z^p, plus -Φ·z^Period when the seasonal lag
        /// is used, and reports stability only if every root lies outside the unit circle. For
        /// example, φ1 = 0.5 gives root 2 and true, while φ1 = 1.2 gives root 0.83 and false. The
        /// lag generator is taken as the second generator.
        /// </summary>
        public bool IsStable(bool withSAR=true)
        {
            if (preprocess.Generators.Count() < 2)
            {
                return true;
            }
            Generator tmp = preprocess.Generators.ElementAt(1);
            if (!(tmp is LaggedY))
            {
                tmp = preprocess.Generators.FirstOrDefault(x => x is LaggedY && (x as LaggedY).Distance == 1);
                throw new NotSupportedException();
            }
            if(tmp == null) { return true; }
            var genY = tmp as LaggedY;
            // The seasonal slot is taken to sit right after the Order lag slots.
            bool sarUsed = (sar_index >= 0) && ActiveCovariate[genY.Order + 1] && withSAR;
            double[] coeff;
            if (sarUsed)
            {
                coeff = new double[Period + 1];
            }
            else
            {
                coeff = new double[genY.Order + 1];
            }
            coeff[0] = 1;

            // Coefficients are packed in active-slot order, so an active slot 0 holds the first
            // one and the lag coefficients start after it.
            int index = 0;
            if (ActiveCovariate[0])
            {
                index++;
            }

            // Reads coefficients from the live model when present and otherwise from the stored
            // ones, so the check also works after Freeze.
            Vector p;
            if (this.model != null)
            {
                int size = this.model.Parameters.Count;
                p = Vector.Create(size);
                for (int i = 0; i < size; i++)
                {
                    p[i] = model.Parameters[i].Value;
                }
            }
            else
            {
                p = this.parameters;
            }

            // Inactive lags keep a zero coefficient, and each active lag consumes the next packed
            // coefficient.
            for (int i = 1; i <= genY.Order; i++)
            {
                coeff[i] = 0;
                if (ActiveCovariate[i])
                {
                    if (this.model != null)
                    {
                        coeff[i] = -p[index++];
                    }
                    else
                    {
                        coeff[i] = -parameters[index++];
                    }
                }
            }

            if (sarUsed)
            {
                coeff[Period] = -p[index];
            }

            var f = new Polynomial(coeff);

            var roots = f.FindRoots();

            if (roots.Any(r => Math.Abs(r) <= 1))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reweights the fit to exclude outliers. Each pass takes the weighted mean and spread of
        /// the residuals over the points still weighted, zeroes the weight of any residual beyond
        /// error_multiplier·sigma, and refits with those weights. It stops when a pass flags no new
        /// point. Weights only ever go to zero, so this ends within len passes.
        /// </summary>
        protected override void ComputeOutliers()
        {
            double width = error_multiplier;
            int len = model.DependentVariable.CountValid;
            IEnumerable<double> weights = null;
            if (model.WeightVector != null)
            {
                weights = model.WeightVector;
            }
            else
            {
                weights = Enumerable.Repeat(1d, len);
            }
            int old_count = 0;
            while (true)
            {
                // Weights are 0 or 1 here, so this is the number of points still counted.
                int count = len - old_count;
                double mean = model.Residuals.Zip(weights, (r, w) => r * w).Sum() / count;
                double sigma = Math.Sqrt(model.Residuals.Zip(weights, (v,w) => (v - mean) * (v - mean) * w).Sum() / count);
                var tmp = model.Residuals.Select(value => (Math.Abs(value - mean) > width * sigma) ? 0d : 1d);
                weights = weights.Zip(tmp, (a,b)=>a*b);
                int error_count = weights.Count(a => a == 0d);
                if (error_count == old_count)
                {
                    break;
                }
                else
                {
                    old_count = error_count;
                    model.ResetComputation();
                    weights = model.WeightVector = weights.ToArray();
                    model.Compute();
                }
            }

            // Every zero-weight position becomes an outlier index.
            outliers = weights.Select((value,idx)=> value == 0 ? idx : -1).Where(a => a >= 0).ToArray();

        }

        /// <summary>
        /// Stores absolute leave-one-out errors |residual / (1 - leverage)|; for example, residual
        /// 2 at leverage 0.5 gives 4.
        /// </summary>
        protected override void StoreAE()
        {
            AE = (model.GetLeverage().Select(value => 1 / (1 - value)).Zip(model.Residuals, (a, b) => Math.Abs(a * b))).ToArray();
        }

        /// <summary>
        /// Must run after the final fit. It stores the coefficients, records the 1-step errors from
        /// the main model, then fits one regression per further horizon h on y shifted by h. The
        /// loop stops at the first horizon that cannot be fitted or that throws NoDataException.
        /// The finally block projects errors for every horizon left.
        /// </summary>
        protected override void CustomPostSelection(IEnumerable<double> originalY, IEnumerable<IEnumerable<double>> originalX)
        {
            var trimmedY = preprocess.Trim.Prepare(originalY);
            // Naive-forecast MAE per horizon, used as the MASE denominator.
            double[] mae = Naive.GetMae(trimmedY, Ahead).ToArray();
            parameters = model.BestFitParameters;

            UpdateLooAndMase(0, this.model, mae[0]);

            DenseVector w = null;

            NumericalVariable y;
            IEnumerable<NumericalVariable> X;

            // With differencing, the series are re-derived from the originals, only active
            // external series are kept, and all are cut to the length of the shortest so rows line
            // up.
            if (preprocess.d != 0 || preprocess.D != 0)
            {
                var preprocessed_sequences = preprocess.reprocess(originalY, originalX, false);
                var val = new NumericalVariable(preprocessed_sequences.First().ToArray());
                var external = preprocessed_sequences.Skip(1).Where(((series, idx) => ActiveCovariate[idx]));
                int min = Math.Min(((IEnumerable<double>)val).Count(), external.Aggregate(Int32.MaxValue, (val1, series) => Math.Min(series.Count(), val1)));

                y = new NumericalVariable(TsUtils.Last(val, min).ToArray());
                X = external.Select(series => new NumericalVariable(TsUtils.Last(series, min).ToArray()));

                if (confidenceWithWeights == ConfidenceOutlier.REUSE
                    && model.WeightVector != null)
                {
                    IEnumerable<double> mask = model.WeightVector;
                    foreach (var filter in preprocess.Filters)
                    {
                        // Not very correct, but should be OK
                        // for a good set of parameters.
                        mask = filter.Weights(mask);
                    }
                    w = mask.ToArray();
                }
            }
            else
            {
                y = model.DependentVariable;
                X = model.IndependentVariables.Cast<NumericalVariable>();
                if (confidenceWithWeights == ConfidenceOutlier.REUSE)
                {
                    w = model.WeightVector;
                }
            }

            int len = y.Count();

            // The last Period observed values, used to fill the seasonal regressor for future
            // rows.
            var lastPeriod = y.Skip(len - Period);

            int last_ahead = 0;

            try
            {
                for (int natural_ahead = 1; natural_ahead < Ahead; natural_ahead++)
                {
                    // Targets start at position h, so row t pairs predictors at t with the value h
                    // steps later.
                    var Y = (y.CreateView(natural_ahead, len) as NumericalVariable);
                    int period_index = Period - natural_ahead;
                    // Fits only if, without a seasonal lag, rows outnumber regressors, or, with
                    // one, h is below Period and the seasonal slot check allows it.
                    if (((sar_index == -1) && (len - natural_ahead > X.Count()))
                        || ((sar_index != -1) && (natural_ahead < Period) && (!fixSAR || period_index < 1 || period_index >= this.ActiveCovariate.Length || !ActiveCovariates[period_index])))
                    {
                        // The seasonal column is shifted by h and its last h rows are taken from
                        // the last period of y, giving len - h values like Y; other columns are
                        // truncated.
                        var X2 = X.Select((varX, index) => {
                            if (fixSAR && index == sar_index)
                            {
                                var tmp = (IEnumerable<double>)varX;
                                var vals = tmp.Skip(natural_ahead)
                                    .Take(len - 2 * natural_ahead)
                                    .Concat(lastPeriod.Take(natural_ahead));
                                return new NumericalVariable(varX.Name, vals.ToArray());
                            }
                            else
                            {
                                return (varX.CreateSubset(0, len - natural_ahead - 1) as NumericalVariable);
                            }
                        });
                        var lm = new LinearRegressionModel(Y, X2.ToArray());
                        if (w != null)
                        {
                            lm.WeightVector = w.Skip(natural_ahead).ToArray();
                        }
                        lm.NoIntercept = true;
                        lm.Compute();
                        // RECOMPUTE applies a fresh outlier cut to this horizon's leave-one-out
                        // errors instead of reusing weights.
                        if (confidenceWithWeights == ConfidenceOutlier.RECOMPUTE)
                        {
                            UpdateLooAndMaseWithOutliers(natural_ahead, lm, mae[natural_ahead], outliers:true);
                        }
                        else
                        {
                            UpdateLooAndMase(natural_ahead, lm, mae[natural_ahead]);
                        }
                        last_ahead = natural_ahead;
                    }
                    else
                    {
                        if ((sar_index != -1) && (natural_ahead < Period)
                            && (!fixSAR || period_index < 1 || period_index >= this.ActiveCovariate.Length || !ActiveCovariates[period_index]))
                        {
                            // Records why the horizon loop stopped early before leaving it.
                            warnings |= (uint)WarningCodes.SAR_LIMTED_ERROR_ESTIMATES;
                        }
                        else
                        {
                            warnings |= (uint)WarningCodes.LIMITED_DATA_INTERNAL;
                        }

                        break;
                    }
                }
            }
            catch (NoDataException) { }
            finally
            {
                // Projects each unfitted horizon i. LOO grows linearly from the 1-step value and
                // MAE with its square root, capped at the variance and the mean absolute deviation
                // of y, and never below the last fitted horizon. For example, loo1 4, variance 30
                // and looLast 10 give 16 at i = 3 and 30 at i = 8. MAPE is set to NaN.
                if (last_ahead < Ahead - 1)
                {
                    double mean = trimmedY.Average();
                    double varA = Stats.Variance(trimmedY);
                    double maeThreshold = trimmedY.Select(value => Math.Abs(value - mean)).Average();
                    double loo1 = GetLoo(0);
                    double mae1 = this.MAE[0];
                    double looLast = GetLoo(last_ahead);
                    double maeLast = GetMae(last_ahead);
                    this.warnings |= (uint)WarningCodes.SOME_ERRORS_PROJECTED;
                    for (int i = last_ahead + 1; i < Ahead; i++)
                    {
                        double LOO = Math.Max(looLast, Math.Min(loo1 * (i + 1), varA));
                        double MAE = Math.Max(maeLast, Math.Min(mae1 * Math.Sqrt(i + 1), maeThreshold));
                        SetLoo(i, LOO);
                        SetMape(i, Double.NaN);
                        SetMae(i, MAE);
                        SetMase(i, MAE / mae[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Caps the horizon at one season when a seasonal lag is used.
        /// </summary>
        int ActualAhead()
        {
            int a = Ahead;
            if (sar_index > 0)
            {
                a = Math.Min(Ahead, Period);
            }
            return a;
        }

        /// <summary>
        /// First stores the weighted leave-one-out errors, then overwrites them, ignoring weights.
        /// Points whose leave-one-out error lies at least error_multiplier times the RMS of those
        /// errors from their mean are left out. Throws NoDataException if fewer than MIN_ERROR_DATA
        /// points remain.
        /// </summary>
        void UpdateLooAndMaseWithOutliers(int k, LinearRegressionModel model, double naive_mae, bool outliers=true)
        {
            UpdateLooAndMase(k, model, naive_mae);
            double width = error_multiplier;
            int len = ((IEnumerable<double>)model.DependentVariable).Count();

            var errors = model.GetLeverage().Select(value => 1 / (1 - value)).Zip(model.Residuals, (a, b) => a * b);

            double mean = errors.Average();
            double stderror = Stats.StandardDeviation(errors);
            // RMS
            stderror = Math.Sqrt(errors.Select(r => r * r).Sum() / len);

            var leverageEnum = model.GetLeverage().GetEnumerator();
            var residualEnum = model.Residuals.GetEnumerator();
            var valueEnum = ((IEnumerable)model.DependentVariable).Cast<double>().GetEnumerator();

            double num = 0;
            double stde = 0;
            double maeErrors = 0;
            double maeErrors2 = 0;
            double mapeErrors = 0;
            int total = model.DependentVariable.CountValid;
            for (int i = 0; i < total; i++)
            {
                leverageEnum.MoveNext();
                residualEnum.MoveNext();
                valueEnum.MoveNext();

                double lev = leverageEnum.Current;
                double error = residualEnum.Current;
                double stat = valueEnum.Current;

                var err = error / (1 - lev);

                // 1 keeps the point and 0 drops it, so the sums below cover only points inside the
                // band.
                double inserr = Math.Abs(err - mean) < width * stderror ? 1 : 0;

                if (!Double.IsNaN(err) && inserr != 0)
                {
                    num += inserr; 

                    double mae = Math.Abs(err * inserr);
                    maeErrors += mae;

                    stde += err * err * inserr;

                    // Zero actual values are skipped for MAPE, which is averaged only over the
                    // points that remain.
                    if (stat != 0)
                    {
                        mapeErrors += Math.Abs(mae / stat);
                        maeErrors2 += inserr;
                    }
                }
            }

            if (num < MIN_ERROR_DATA)
            {
                throw new NoDataException(num);
            }
            if (maeErrors2 < MIN_ERROR_DATA)
            {
                mapeErrors = Double.NaN;
                warnings |= (uint)WarningCodes.LIMITED_MAPE;
            }

            SetLoo(k, stde / num);
            SetMase(k, maeErrors / (num * naive_mae));
            SetMae(k, maeErrors / num);
            SetMape(k, mapeErrors / maeErrors2);
        }

        /// <summary>
        /// Turns each residual into a leave-one-out error by dividing by (1 - leverage) and
        /// accumulates weighted squared, absolute and relative errors. Zero-weight and NaN points
        /// are skipped. With k = -1 only the competition LOO is set; otherwise LOO, MAE, MASE and
        /// MAPE are set for horizon k.
        /// </summary>
        void UpdateLooAndMase(int k, LinearRegressionModel model, double naive_mae)
        {
            int r = model.DependentVariable.CountValid;
            IEnumerator<double> weightEnum = null;
            var leverageEnum = model.GetLeverage().GetEnumerator();
            var residualEnum = model.Residuals.GetEnumerator();
            var valueEnum = ((IEnumerable)model.DependentVariable).Cast<double>().GetEnumerator();

            double num = 0;

            if(model.WeightVector==null)
            {
                weightEnum = Enumerable.Repeat(1d, r).GetEnumerator();
            }
            else
            {
                weightEnum = model.WeightVector.GetEnumerator();
            }

            double stde = 0;
            double maeErrors = 0;
            double maeErrors2 = 0;
            double mapeErrors = 0;
            for (int i = 0; i < r; i++)
            {
                bool ok = leverageEnum.MoveNext();
                ok &= weightEnum.MoveNext();
                ok &= residualEnum.MoveNext();
                ok &= valueEnum.MoveNext();
                // Leverage, weight, residual and value sequences must all hold at least CountValid
                // items.
                if (!ok) { throw new IndexOutOfRangeException(); }

                double lev = leverageEnum.Current;
                double error = residualEnum.Current;
                double weight = weightEnum.Current;
                double stat = valueEnum.Current;

                var err = 1 / (1 - lev);

                if (!Double.IsNaN(err) && weight!=0)
                {

                    num += weight;

                    double mae = Math.Abs(err * error * weight);
                    maeErrors += mae;

                    stde += err * error * err * error * weight;

                    if (stat != 0)
                    {
                        maeErrors2 += weight;
                        mapeErrors += Math.Abs(mae / stat);
                    }
                }
            }

            // Total weight below MIN_ERROR_DATA means too little data for error estimates.
            if (num < MIN_ERROR_DATA)
            {
                throw new NoDataException(num);
            }
            if (maeErrors2 < MIN_ERROR_DATA)
            {
                mapeErrors = Double.NaN;
                // The constructor call uses k = -1, so it does not raise the MAPE warning.
                if (k >= 0) { warnings |= (uint)WarningCodes.LIMITED_MAPE; }
            }

            if (k == -1)
            {
                SetCompetitionLoo(stde / num);
            }
            else
            {
                SetLoo(k, stde / num);
                SetMase(k, maeErrors / (num * naive_mae));
                SetMae(k, maeErrors / num);
                SetMape(k, mapeErrors / maeErrors2);
            }

        }

        /// <summary>
        /// Marks outlier indices over the internal observations, then lets the preprocessor map the
        /// mask back onto the original series.
        /// </summary>
        public override IEnumerable<bool> Outliers()
        {
            bool[] b = new bool[observations];
            foreach (int o in outliers)
            {
                b[o] = true;
            }
            return preprocess.Outliers(b);
        }

        /// <summary>
        /// Same mask as Outliers but indexed by internal observation, without mapping.
        /// </summary>
        internal IEnumerable<bool> UnprojectedOutliers()
        {
            bool[] b = new bool[observations];
            foreach (int o in outliers)
            {
                b[o] = true;
            }
            return b;
        }

        internal int[] InternalOutliers { get { return outliers; } }

        /// <summary>
        /// Drops the regression model. Afterwards LinearModel returns null, and only members that
        /// read the stored coefficients can run.
        /// </summary>
        internal override void Freeze()
        {
            model = null;
        }

        /// <summary>
        /// Appends the active flags, separated by semicolons, to the base text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ";" + (ActiveCovariate!=null ? string.Join(";", ActiveCovariate) : "");
        }

        #region Forecast
        /// <summary>
        /// Forecasts recursively. y is a lazy concatenation over the forecasted list, so each
        /// Prepare call sees the forecasts added before it. The outputs are then reverted to the
        /// original scale and clamped at zero when ForcePositive is set.
        /// </summary>
        public override ForecastSeries Forecast(IEnumerable<ICovariate> newX, IEnumerable<double> newY, double level)
        {
            List<double> forecasted = new List<double>();

            if (newX == null)
            {
                newX = Enumerable.Empty<ICovariate>();
            }

            newY = preprocess.PrepareY(newY);

            var y = newY.Concat(forecasted);
            int index = newY.Count();

            for (int i = 0; i < Ahead; i++)
            {
                // AR model, SAR models or SARMA models

                var parameters = preprocess.Prepare(y, newX.Select(c=>c.X), ActiveCovariates);
                // Uses the stored coefficients, not the local predictor array named parameters.
                double f = Compute(parameters);

                forecasted.Add(f);
            }

            var vals = preprocess.RevertY(forecasted);
            if (ForcePositive)
            {
                vals = vals.Select(val => Math.Max(0, val));
            }
            return InitSeries(vals, Ahead, level);
        }

        /// <summary>
        /// Predictor length must match the number of stored coefficients.
        /// </summary>
        double Compute(double[] predictors)
        {
            return parameters.DotProduct((DenseVector)predictors);
        }

        public bool[] ActiveCovariate { get { return ActiveCovariates; } }
        #endregion

        #region Serialization
        /// <summary>
        /// Parameterless constructor leaves every field at its default or initializer value.
        /// </summary>
        public LinearModelMultiLoo() { }

        /// <summary>
        /// Field initializers still run here, so error_multiplier, fixSAR and confidenceWithWeights
        /// return to their defaults. The model stays null, so the object behaves as if frozen.
        /// </summary>
        private LinearModelMultiLoo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            ActiveCovariates = (bool[])info.GetValue("ActiveCovariates", typeof(bool[]));
            parameters = (Vector)info.GetValue("parameters", typeof(Vector));
            outliers = (int[])info.GetValue("outliers", typeof(int[]));
            observations = info.GetInt32("observations");
            sar_index = info.GetInt32("sar");
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ActiveCovariates", ActiveCovariates, typeof(bool[]));
            info.AddValue("parameters", parameters, typeof(Vector));
            info.AddValue("outliers", outliers, typeof(int[]));
            info.AddValue("observations", observations, observations.GetType());
            // Key name must match the one read in the deserializing constructor.
            info.AddValue("sar", sar_index);
        }
        #endregion
    }
}
