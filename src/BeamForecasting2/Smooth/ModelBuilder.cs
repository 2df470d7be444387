/*
 * Builds one forecasting model for a time series. Init takes the series' observations, covariates,
 * lock flags and lags, and resets the settings for its sampling. Train trims the data and
 * optionally normalizes it, and returns a Zero or Naive model when too little remains. Otherwise
 * it fills a ModelPool with a naive model (only when there are no covariates) and with linear
 * regressions found by backward elimination, once on the trimmed data and again after a seasonal
 * Diff. The pool is ordered by competition LOO; the first stable model is post-processed, its
 * outliers are written to the series, and it is frozen. Init must run before Train, and ToCSV
 * reads the pool from the last Train.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Extreme.Statistics;
using BeamForecasting2.Smooth.ParameterElimination;
using BeamCommon;
using BeamForecasting2.Smooth.Preprocess;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth.CovariateGenerator;

namespace BeamForecasting2.Smooth
{
    using Naive = Models.Naive;

    public class ModelBuilder : IModelBuilder
    {
        /// <summary>
        /// Passed to PostSelection on the chosen or fallback model; a Zero model gets false
        /// instead.
        /// </summary>
        public bool Outliers { get { return _Outliers; } set { _Outliers = value; } }
        private bool _Outliers = true;
        /// <summary>
        /// -1 lets GetMaxAR choose 5 for monthly and 3 otherwise. Init sets 5, 2 or 3 for monthly,
        /// quarterly and yearly, and leaves the value as it was for other samplings.
        /// </summary>
        public int MaxAR = -1;
        /// <summary>
        /// Minimum length for error estimation. After trimming and normalizing, 5 points or fewer
        /// give a bare naive model, the seasonal naive needs Period + 5 points, and the fallback
        /// naive in AddArModels needs at least 5.
        /// </summary>
        public const int MIN_ERROR_DATA = 5;
        private DiffTest diffTest = SimpleDiff.KPSS;
        private SeasonalDiff deseason = SeasonalDiff.COMPETE;
        private bool includeSAR = true;
        private bool fixSAR = true;
        private bool favourYearlyNaive = true;
        private bool stabilityTest = true;
        /// <summary>
        /// Handed to every Naive built in Train; when it is exactly 0, the seasonal naive gets
        /// false for its flag.
        /// </summary>
        private double boostPeriodic = 1.0;

        private int ahead;
        private IEnumerable<double> _Y;
        private IEnumerable<IEnumerable<double>> _X;
        private IEnumerable<bool> _LockedX;
        private IEnumerable<int> _Lags;

        /// <summary>
        /// Kept for StoreOutliers, which reads its period and adds outliers to it.
        /// </summary>
        private ITimeSeries series;

        public SamplingEnum sampling;
        private ParameterElimination.EliminationStrategy parameterSelection;
        /// <summary>
        /// Recreated by each Train that gets past the empty-data return; AddArModels adds to it.
        /// </summary>
        private ModelPool pool;
        public bool Intermittent;
        private bool positive;
        private bool normalize;
        private bool maxARFix = true;
        private double maxARFixDiv = 5;
        /// <summary>
        /// True when Init got doTrim false; Train then gives the stored fullLength and trimmed to
        /// Trim instead of letting it decide.
        /// </summary>
        private bool alreadyTrimmed;

        #region properties
        public IEnumerable<double> Y
        {
            set { _Y = value; }
            get { return _Y; }
        }

        public IEnumerable<IEnumerable<double>> X
        {
            set { _X = value; }
            get { return _X; }
        }

        public EliminationStrategy ParameterSelectionStrategy
        {
            get { return parameterSelection; }
            set { parameterSelection = value; }
        }

        public bool StabilityTest
        {
            get { return stabilityTest; }
            set { stabilityTest = value; }
        }

        public bool IsTrimming { get { return !alreadyTrimmed; } }

        public bool Normalize { get { return normalize; } set { normalize = value; } }

        public bool PositiveForecasts
        {
            set { positive = value; }
            get { return positive; }
        }

        public bool SAR
        {
            set { includeSAR = value; }
            get { return includeSAR; }
        }

        public bool FixSAR
        {
            set { fixSAR = value; }
            get { return fixSAR; }
        }

        public DiffTest Diff
        {
            set { diffTest = value; }
            get { return diffTest; }
        }

        public SeasonalDiff SeasonalDifference
        {
            set { deseason = value; }
            get { return deseason; }
        }

        public bool FavourYearlyNaive { set { favourYearlyNaive = value; } get { return favourYearlyNaive; } }

        public bool MaxARFix { set { maxARFix = value; } get { return maxARFix; } }

        public double MaxARFixDiv { set { maxARFixDiv = value; } get { return maxARFixDiv; } }

        public double BoostPeriodic { set { boostPeriodic = value; } get { return boostPeriodic; } }

        #endregion properties

        /// <summary>
        /// Selection defaults to MinStatistic; X starts empty, but Init sets it to null for a
        /// series without covariates.
        /// </summary>
        public ModelBuilder()
        {
            parameterSelection = new MinStatistic();
            _X = Enumerable.Empty<IEnumerable<double>>();
        }

        /// <summary>
        /// xIncludesForecast defaults to true here.
        /// </summary>
        public void Init(ITimeSeries series, int ahead, bool doTrim = true)
        {
            Init(series, ahead, doTrim, true);
        }

        /// <param name="xIncludesForecast">Do X data contain forecast period</param>
        public void Init(ITimeSeries series, int ahead, bool doTrim, bool xIncludesForecast)
        {
            this.series = series;
            this.ahead = ahead;

            sampling = series.Sampling;

            _Y = series.Observations;
            // A trimmed count of 0 and the full observation count make Train's Trim keep every
            // point; DataAlreadyTrimmed, called after Init, can replace both.
            alreadyTrimmed = !doTrim;
            if (!doTrim)
            {
                trimmed = 0;
                fullLength = _Y.Count();
            }

            // When X holds the forecast period, SkipEnd(ahead) is applied so each covariate lines
            // up with the observations; Train later requires each one to be at least as long as
            // the untrimmed series.
            if (series.Covariates != null)
                if (xIncludesForecast)
                    _X = series.Covariates.Select(cov => cov.X.SkipEnd(ahead).ToArray()).ToArray();
                else
                    _X = series.Covariates.Select(cov => cov.X.ToArray());


            if (series.Covariates != null)
            {
                _LockedX = series.Covariates.Select(cov => cov.Locked);
                _Lags = series.Covariates.Select(cov => cov.Lag);
            }
            else
            {
                // With no covariates, all three are null, so Train fits purely autoregressive
                // models.
                _X = null; _LockedX = null; _Lags = null;
            }

            #region defaults
            // Every Init reapplies these defaults, so a caller who wants other values must set the
            // properties after Init.
            Diff = SimpleDiff.KPSS;

            StabilityTest = true;
            PositiveForecasts = series.PositiveForecasts;
            SeasonalDifference = SeasonalDiff.COMPETE;

            // Only the intermittent label sets the flag; it is passed to every linear model.
            Intermittent = series.TsLabel == LabelingTS.Labels.intermittent;
            #endregion defaults

            // Monthly allows 5 AR lags and quarterly 2, both with seasonal lag columns. Yearly
            // allows 3, with no seasonal differencing and no seasonal lag.
            if (series.Sampling == SamplingEnum.MONTHLY)
            {
                SeasonalDifference = SeasonalDiff.COMPETE;
                MaxAR = 5;
                SAR = true;
                FixSAR = true;
            }
            else if (series.Sampling == SamplingEnum.QUARTERLY)
            {
                SeasonalDifference = SeasonalDiff.COMPETE;
                MaxAR = 2;
                SAR = true;
                FixSAR = true;
            }
            else if (series.Sampling == SamplingEnum.YEARLY)
            {
                SeasonalDifference = SeasonalDiff.NO;
                MaxAR = 3;
                SAR = false;
                FixSAR = false;
                FavourYearlyNaive = true;
            }
            BoostPeriodic = 1.0;
        }

        /// <summary>
        /// For a caller who ran Init with doTrim false: supplies the untrimmed length and the count
        /// of trimmed points that Train hands to Trim.
        /// </summary>
        public void DataAlreadyTrimmed(int fullLength, int trimmed)
        {
            this.fullLength = fullLength;
            this.trimmed = trimmed;
        }

        /// <summary>
        /// Returns a frozen model; the pool is rebuilt here, so ToCSV reflects this call.
        /// </summary>
        public IModel Train()
        {
            Naive naive = null;
            // The yearly naive variant is requested only for yearly sampling.
            bool useYearlyNaive = favourYearlyNaive && sampling == SamplingEnum.YEARLY;

            var YToUse = _Y;

            // Filters are added in this order: trim, normalize, then the differencing inside
            // AddArModels. Models built before the seasonal Diff receive preprocessor.Split();
            // later ones receive the preprocessor itself.
            DataPreprocess preprocessor = new DataPreprocess(sampling);
            Trim trim = new Trim();
            if (alreadyTrimmed)
            {
                YToUse = trim.Init(YToUse, fullLength, trimmed);
            }
            else
                YToUse = trim.Init(YToUse);

            preprocessor.AddFilter(trim);

            // If everything was trimmed away, a Zero model with ZERO_DATA is post-selected on the
            // untrimmed observations, with outlier handling off.
            if (YToUse.Count() == 0)
            {
                var model = new Zero(preprocessor, YToUse, sampling.Period, ahead, positive);
                model.warnings |= (uint)WarningCodes.ZERO_DATA;
                model.PostSelection(_Y, X, false);
                model.Freeze();
                return model;
            }

            bool useExternal = (X != null && X.Any());
            // Each covariate needs at least trim.FullLength values; for example, 60 observations
            // require 60 covariate values after the cut made in Init.
            if (useExternal && X.Any(series => series.Count() < trim.FullLength))
            {
                throw new CovariatesDataException("At least one covariate is too short", -1);
            }

            #region Normalize
            if (this.Normalize)
            {
                var normalize = new Normalize();
                YToUse = normalize.Initialize(YToUse);
                preprocessor.AddFilter(normalize);
            }
            #endregion Normalize

            this.pool = new ModelPool();

            int len = YToUse.Count();
            // avgModel is the non-seasonal naive. naive holds whichever naive wins and is the
            // fallback when the pool empties or post-selection fails.
            Naive avgModel = naive = new Naive(preprocessor.Split(), YToUse, sampling.Period, ahead, false, positive, useYearlyNaive, boostPeriodic);

            // For example, 5 points after trimming give this naive with NO_ERROR_DATA and no
            // regression.
            if (len <= MIN_ERROR_DATA)
            {
                avgModel.PostSelection(_Y, X, _Outliers);
                avgModel.Freeze();
                avgModel.warnings |= (uint)WarningCodes.NO_ERROR_DATA;
                return avgModel;
            }

            #region SeasonalNaive

            // With monthly period 12 this needs at least 17 points. The seasonal variant replaces
            // the average one only when its competition LOO is strictly lower.
            if (sampling.Period >= 2 && len >= (sampling.Period + MIN_ERROR_DATA))
            {
                bool fixBoost = !(boostPeriodic == 0.0);
                Naive seasonalIncluded = new Naive(preprocessor.Split(), YToUse, sampling.Period, ahead, true, positive, fixBoost, boostPeriodic);
                if (avgModel.GetCompetitionLoo() > seasonalIncluded.GetCompetitionLoo())
                    avgModel = naive = seasonalIncluded;
            }
            #endregion SeasonalNaive

            // With external covariates, the naive stays out of the pool and is used only as
            // fallback.
            if (!useExternal)
                pool.Add(avgModel);

            IEnumerable<IEnumerable<double>> X_local = null;

            try
            {
                if (useExternal)
                    X_local = X;
                AddArModels(YToUse, X_local, preprocessor.Split(), ahead);

                #region Difference
                // Seasonal differencing needs a period above 2, a seasonal option other than NO,
                // and more than Period + MaxAR + 2 points, e.g. over 19 for monthly with MaxAR 5.
                // Models on the differenced data then compete in the same pool.
                if (sampling.Period > 2 && this.deseason != SeasonalDiff.NO && YToUse.Count() > sampling.Period + MaxAR + 2)
                {
                    Diff diff = new Diff();
                    YToUse = diff.Initialize(YToUse, 1, sampling.Period);
                    preprocessor.AddFilter(diff);
                    AddArModels(YToUse, X_local, preprocessor, ahead);
                }
                #endregion Difference
            }
            catch (CovariatesDataException e)
            {
                // Covariate length problems reach the caller; any other failure is printed, and
                // selection goes on with the models already pooled.
                throw e;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            #region Model selection
            Model bestModel = null;
            // Takes the lowest-LOO model. With StabilityTest on, an unstable linear model is
            // removed and the next one tried; once the pool is empty, the naive ends the loop.
            while (bestModel == null)
            {
                bestModel = (pool.Any()) ? pool.First() : naive;
                if (bestModel is LinearModelMultiLoo)
                {
                    LinearModelMultiLoo bm = bestModel as LinearModelMultiLoo;
                    if (StabilityTest && !bm.IsStable(true))
                    {
                        pool.Remove(bestModel);
                        bestModel = null;
                    }
                }
            }

            try
            {
                bestModel.PostSelection(_Y, X, _Outliers);
            }
            catch (NoDataException)
            {
                naive.warnings |= (uint)WarningCodes.OUTLIER_LIMITED_DATA;
                naive.PostSelection(_Y, X, _Outliers);
                naive.Freeze();
                return naive;
            }
            // Outliers are written to the series before freezing.
            StoreOutliers(bestModel);
            bestModel.Freeze();
            #endregion Model selection

            return bestModel;
        }


        /// <summary>
        /// Maps each internal outlier index of a linear model to positions in the untrimmed series.
        /// trimmedNotUsed is FullLength minus regression rows minus d minus D*S. For example,
        /// FullLength 120, 100 rows, d 1, D 1 and S 12 give 7. Outlier 10 becomes {10, 11} for d 1,
        /// then {10, 22, 11, 23} for D 1, then {17, 29, 18, 30}.
        /// </summary>
        private void StoreOutliers(Model model)
        {
            if (model is LinearModelMultiLoo)
            {
                LinearModelMultiLoo m = model as LinearModelMultiLoo;
                int mlen = m.LinearModel.DependentVariable.Count();
                var outliersIds = m.InternalOutliers;
                int trimmedNotUsed = m.Preprocess.Trim.Trimmed;
                int d = m.Preprocess.d;
                int D = m.Preprocess.D;
                int S = series.Sampling.Period;
                trimmedNotUsed = m.Preprocess.Trim.FullLength - (mlen + d + D * S);

                foreach (int id in outliersIds)
                {
                    var outlier = new List<int>() { id };
                    // For d 2 the list is id, id + 2, id + 1; for d 1 it is id, id + 1.
                    if (d == 2)
                        outlier.Add(id + 2);
                    if (d >= 1)
                        outlier.Add(id + 1);

                    var outliersIndex = outlier.SelectMany(i => { return new int[] { i, i + S }; });
                    // The seasonal pairs are kept only when D is exactly 1.
                    if (D != 1)
                        outliersIndex = outlier;
                    outliersIndex = outliersIndex.Select(i => i + trimmedNotUsed);

                    series.AddOutlier(outliersIndex, d, D);
                }
            }

        }

        /// <summary>
        /// Fits a chain of regressions by backward elimination and pools each one that has a valid
        /// LOO. Each column's Name holds its index in covariatesInit, so a loser maps back to its
        /// column.
        /// </summary>
        private void AddArModels(IEnumerable<double> Y, IEnumerable<IEnumerable<double>> X, DataPreprocess preprocessor, int ahead, bool dataFitered = false)
        {

            #region KPSS
            Diff diff;
            IEnumerable<double> data;
            try
            {
                diff = new Diff();
                // diffTest decides on differencing. The filter is kept, and the data marked
                // filtered, only when Initialize returns a different sequence object. Too little
                // data for the test ends the method with no models.
                data = diff.Initialize(Y, diffTest);
                if (Y != data)
                {
                    preprocessor.AddFilter(diff);
                    Y = data;
                    dataFitered = true;
                }
            }
            catch (Extreme.Statistics.InsufficientDataException)
            {
                return;
            }
            #endregion KPSS

            #region Covariates
            int history = Y.Count();
            int numberOfModels = 0;
            // The lag count depends on the length after this differencing.
            int maxAR = GetMaxAR(history);

            int len = Y.Count();

            // Stays -1 unless the seasonal lag column is added, then becomes maxAR + 1; it is
            // given to every model as SAR.
            int saIndex = -1;

            #region Initialization
            List<IEnumerable<double>> covariatesInit = new List<IEnumerable<double>>();

            // Column order is constant, lagged Y, optional seasonal lag, then external covariates.
            // Generators are registered with the preprocessor in the same order.
            Constant constant = new Constant();
            covariatesInit.Add(constant.Initialize(Y.Count(), 1.0));
            preprocessor.AddGenerator(constant);

            LaggedY laggedY = new LaggedY();
            covariatesInit.AddRange(laggedY.Initialize(Y, maxAR));
            preprocessor.AddGenerator(laggedY);

            // The seasonal lag needs a period longer than maxAR and more than three periods of
            // data, e.g. over 36 monthly points.
            if (includeSAR && sampling.Period > maxAR && len > 3 * sampling.Period)
            {

                //SA
                LaggedY lastSA = new LaggedY();
                covariatesInit.AddRange(lastSA.Initialize(Y, 1, sampling.Period));
                preprocessor.AddGenerator(lastSA);
                saIndex = maxAR + 1;
            }

            // Index of the first external covariate column, where locking starts.
            int arLoop = covariatesInit.Count;
            ExternalCovariates externalCovariates = null;
            if (X != null && X.Any())
            {
                externalCovariates = new ExternalCovariates();
                var covariateProperties = preprocessor.Trim;
                // Trim's full length and trimmed count, plus the lags, let the external columns
                // line up with Y.
                covariatesInit.AddRange(externalCovariates.Initialize(X, sampling, covariateProperties.FullLength, covariateProperties.Trimmed, _Lags));
                preprocessor.AddGenerator(externalCovariates);
            }


            int covariatesCount = covariatesInit.Count;
            var activeCovariates = Enumerable.Repeat(true, covariatesCount).ToArray();
            #endregion Initialization


            parameterSelection.Initialize(Y, covariatesInit);
            #region Locking
            // One covariate may span GetSize columns; a locked one is handed to Lock with its
            // first column and its width. totalLocks starts at -1, so two locked covariates give 1
            // and one gives 0. The loop below stops when the column count falls to that number.
            int totalLocks = 0;
            if (externalCovariates != null && _LockedX != null)
            {
                totalLocks = -1;
                int covariate = arLoop;
                int remainingCovariates = 0;
                foreach (bool locked in _LockedX)
                {
                    int covToRemove = externalCovariates.GetSize(remainingCovariates++);
                    if (locked)
                    {
                        parameterSelection.Lock(covariate, covToRemove);
                        totalLocks++;
                    }
                    covariate += covToRemove;
                }
                totalLocks = Math.Max(0, totalLocks);
            }
            #endregion Locking
            parameterSelection.PostInit();
            // Each pass fits a regression on the active columns, stores it if a loser was found,
            // and switches that loser off; covariatesCount drops by one per pass.
            for (; covariatesCount > totalLocks; covariatesCount--)
                {
                    #region Model estimation
                    // Row count is the length of the shortest active column (inactive ones count
                    // as int.MaxValue), capped by Y. All series are taken from their ends so rows
                    // align; e.g. Y of 50 and a lag column of 45 give 45 rows.
                    var count = Math.Min(len,
                        covariatesInit.Zip(activeCovariates, (cov, flag) => flag ? cov.Count() : int.MaxValue).Min());

                    count = Math.Min(Y.Count(), count);

                    int i = 0;
                    Extreme.Statistics.NumericalVariable dependent = new Extreme.Statistics.NumericalVariable(
                        Y.Last(count).ToArray());

                    var covariates = new List<Extreme.Statistics.NumericalVariable>(covariatesInit.Count);
                    var e = activeCovariates.GetEnumerator();
                    foreach (var covariate in covariatesInit)
                    {
                        e.MoveNext();

                        if (!(bool)e.Current)
                        {
                            ++i;
                            continue;
                        }
                        Extreme.Statistics.NumericalVariable cov = new Extreme.Statistics.NumericalVariable(
                            covariate.Last(count).ToArray());
                        // i advances for skipped columns too, so the name is the index into
                        // covariatesInit.
                        cov.Name = "" + i++;
                        covariates.Add(cov);
                    }
                    Variable loser;

                    // There is no intercept term, as the Constant column plays that role.
                    LinearRegressionModel lmodel = new Extreme.Statistics.LinearRegressionModel(dependent,
                        covariates.ToArray()) { NoIntercept = true };

                    // Any failure to fit or to pick a loser yields null.
                    try
                    {
                        lmodel.Compute();
                        loser = parameterSelection.GetLoser(lmodel, activeCovariates);
                    }
                    catch (InsufficientDataException)
                    {
                        loser = null;
                    }
                    catch (Exception)
                    {
                        loser = null;
                    }

                    // With no loser, an alternate is requested only while more than totalLocks + 1
                    // columns remain; no model is stored in this case.
                    if (loser == null)
                    {
                        if (covariatesCount > totalLocks + 1)
                            loser = parameterSelection.GetAlternateLoser(lmodel, activeCovariates);
                    }
                    else
                    {

                        #region storeModel
                        try
                        {
                            bool[] activeFromModel = new bool[covariatesInit.Count];
                            lmodel.Parameters.ForEach(param => { activeFromModel[int.Parse(param.Variable.Name)] = true; });

                            // activeCovariates.ToArray() gives the model its own copy, since the
                            // array keeps changing in later passes.
                            Model model = new LinearModelMultiLoo(lmodel, preprocessor, activeCovariates.ToArray()
                                , ahead, sampling.Period, positive, Intermittent);
                            var linModel = ((LinearModelMultiLoo)model);
                            linModel.AR = maxAR;
                            linModel.SAR = saIndex;
                            linModel.fixSAR = fixSAR;

                            // ModelPool.Add throws on a NaN LOO, so such models are skipped.
                            if (!double.IsNaN(model.GetCompetitionLoo()))
                            {
                                pool.Add(model);
                                ++numberOfModels;
                            }

                        }
                        catch (NoDataException)
                        {
                        }
                        #endregion storeModel

                    }

                    #endregion Control of variables

                    // No loser ends elimination; otherwise its name gives the column to drop, and
                    // the strategy is told.
                    if (loser == null)
                        break;
                    int toLose = int.Parse(loser.Name);
                    parameterSelection.Removed(toLose);
                    activeCovariates[toLose] = false;
                }
            // When no regression was stored, but the data were differenced here and at least 5
            // points remain, a plain naive on the differenced data with boost 0 joins the pool.
            if (numberOfModels == 0)
                if (dataFitered && Y.Count() >= MIN_ERROR_DATA)
                    pool.Add(new Naive(preprocessor, Y, sampling.Period, ahead, false, positive, false, 0.0));
        }
        #endregion Covariates


        /// <summary>
        /// Caps the lag count; -1 means 5 for monthly, else 3. With maxARFix, history is divided by
        /// maxARFixDiv and truncated, e.g. 18 / 5 = 3.6 gives 3. Otherwise the cap is history - 3,
        /// so 6 points allow at most 3.
        /// </summary>
        private int GetMaxAR(int history)
        {
            int maxAR = this.MaxAR;

            if (MaxAR == -1)
                maxAR = sampling == SamplingEnum.MONTHLY ? 5 : 3;

            if (maxARFix)
                return (int)Math.Min(history / maxARFixDiv, maxAR);
            else
                return Math.Min(history - (MIN_ERROR_DATA - 2), maxAR);
        }


        /// <summary>
        /// Read only when Train sees alreadyTrimmed.
        /// </summary>
        private int fullLength;

        private int trimmed;

        /// <summary>
        /// model indexes the pool in LOO order. A Naive gives its YData on one line. A linear model
        /// gives the dependent values, a blank line, then one line per independent column. Other
        /// kinds give null.
        /// </summary>
        public string ToCSV(int model)
        {
            var m = pool.Get(model);
            if (m is Naive)
                return string.Join(",", (m as Naive).YData);
            else if (m is LinearModelMultiLoo)
            {
                LinearModelMultiLoo modelML = m as LinearModelMultiLoo;
                var sb = new StringBuilder();
                sb.AppendLine(string.Join(",", modelML.LinearModel.DependentVariable));
                sb.AppendLine();
                foreach (var covariate in modelML.LinearModel.IndependentVariables)
                {
                    sb.AppendLine(string.Join(",", covariate.Cast<double>()));
                }
                return sb.ToString();
            }
            else
                return null;
        }
    }
}
