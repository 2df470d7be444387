/*
 * Abstract base for forecasting models. It holds the horizon, period, positivity flag and
 * preprocessing, plus per-step error arrays (Loo, MASE, MAE, MAPE) that are copied into every
 * forecast. Construction leaves a one-item Loo array so a competition score can be set early.
 * PostSelection then runs the subclass hooks, resizes the arrays to Ahead while keeping the first
 * Loo value, and lets CustomPostSelection fill them through the Set methods. The Forecast
 * overloads all lead to the abstract three-argument Forecast, and InitSeries packs errors and
 * bounds into a ForecastSeries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamCommon;
using Extreme.Statistics;
using Extreme.Statistics.Distributions;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth
{
    [Serializable]
    internal abstract class Model : IModel, ISerializable
    {
        public const int MIN_ERROR_DATA = 5;
        public double[] AE;
        /// <summary>
        /// Holds one value until PostSelection and one per step ahead afterwards; index 0 is the
        /// competition score and survives the resize.
        /// </summary>
        private double[] LoocvErrors;
        private double[] MaseAhead;
        private double[] MaeAhead;
        private double[] MapeAhead;
        public uint warnings;              

        public  abstract ForecastSeries Forecast(IEnumerable<ICovariate> newX, IEnumerable<double> newY, double confidence = .95);
        protected abstract void CustomPostSelection(IEnumerable<double> originalY, IEnumerable<IEnumerable<double>> originalX);
        protected abstract void StoreAE();
        protected abstract void ComputeOutliers();
        public abstract IEnumerable<bool> Outliers();
        internal abstract void Freeze();      

        public double[] MASE => MaseAhead;
        public double[] MAE => MaeAhead;
        public double[] MAPE => MapeAhead;
        public double[] MSE => LoocvErrors;
        public uint Warnings => warnings;

        int ahead;
        int period;
        bool forcePositive;
        protected DataPreprocess preprocess;

        internal bool ForcePositive { get => forcePositive; set => forcePositive = value; }
        internal int Period => period;
        public int Ahead => ahead;
        int IModel.Ahead => ahead;
        #region Constructors
        internal Model(DataPreprocess preprocess, IEnumerable<double> data, int ahead, int period, bool forcePositive)
        {
            this.period = period;
            this.ahead = ahead;
            this.preprocess = preprocess;
            this.forcePositive = forcePositive;
            // One slot lets SetCompetitionLoo and GetCompetitionLoo work before PostSelection. The
            // other error arrays stay null until PostSelection or deserialization, so InitSeries
            // needs one of those first.
            LoocvErrors = new double[1];
        }
        #endregion
        /// <summary>
        /// Each shorter overload passes empty sequences for what it lacks, so a subclass only
        /// implements the three-argument form.
        /// </summary>
        public ForecastSeries Forecast(double confidence = .95)
        {
            return Forecast(Enumerable.Empty<ICovariate>(), Enumerable.Empty<double>(), confidence);
        }
        public virtual ForecastSeries Forecast(IEnumerable<double> Y, double confidence = .95)
        {
            return Forecast(Enumerable.Empty<ICovariate>(), Y, confidence);
        }
        public virtual ForecastSeries Forecast(IEnumerable<ICovariate> X, double confidence = .95)
        {
            return Forecast(X, Enumerable.Empty<double>(), confidence);
        }
        #region Info

        protected virtual string CustomModelInfo()
        {
            return null;
        }
        #endregion

        internal void PostSelection(IEnumerable<double> originalY, IEnumerable<IEnumerable<double>> X, bool outliers = true)
        {
            // Subclass hooks run in this order: StoreAE, then ComputeOutliers when requested, then
            // CustomPostSelection once the arrays are sized.
            StoreAE();
            if (outliers) ComputeOutliers();
            // Keeps the competition score across the resize; for example, ahead 6 gives six slots,
            // with slot 0 unchanged and slots 1 to 5 at zero.
            double Loo1 = LoocvErrors[0];
            LoocvErrors = new double[ahead];
            LoocvErrors[0] = Loo1;
            MaseAhead = new double[Ahead];
            MaeAhead = new double[Ahead];
            MapeAhead = new double[Ahead];
            CustomPostSelection(originalY, X);
        }
        protected void SetLoo(int k, double value)
        {
            LoocvErrors[k] = value;
        }
        protected void SetLoo(IEnumerable<double> value)
        {
            // A sequence of the wrong length is dropped without error, so callers must pass
            // exactly as many values as the array holds: Ahead after PostSelection, one before it.
            if (LoocvErrors.Length != value.Count()) return;
            LoocvErrors = value.ToArray();
        }
        protected double GetLoo(int k)
        {
            return LoocvErrors[k];
        }

        protected void SetMae(int k, double value)
        {
            MaeAhead[k] = value;
        }
        protected void SetMae(IEnumerable<double> value)
        {
            if (MaeAhead.Length != value.Count()) return;
            MaeAhead = value.ToArray();
        }
        protected double GetMae(int k)
        {
            return MaeAhead[k];
        }

        protected void SetMape(int k, double value)
        {
            MapeAhead[k] = value;
        }
        protected void SetMape(IEnumerable<double> value)
        {
            if (MapeAhead.Length != value.Count()) return;
            MapeAhead = value.ToArray();
        }

        protected void SetMase(int k, double value)
        {
            MaseAhead[k] = value;
        }

        protected void SetMase(IEnumerable<double> value)
        {
            if (MaseAhead.Length != value.Count()) return;
            MaseAhead = value.ToArray();
        }

        [Obsolete("You have accest to the MASE from withing a Forecast")]
        public double GetMase(int k)
        {
            return MaseAhead[k];
        }
        [Obsolete("You have accest to the MASE from withing a Forecast or throught the MASE parameter")]
        public double[] Mase()
        {
            return MaseAhead;
        }
        
        #region Competition
        internal void SetCompetitionLoo(double loo)
        {
             LoocvErrors[0] = loo;
        }        
        public virtual double GetCompetitionLoo()
        {
            return LoocvErrors[0];
        }

        public double[] GetLooArray()
        {
            // Returns a copy, so callers cannot alter the stored errors through it.
            return LoocvErrors.ToArray();
        }
        #endregion 

        #region Generate Bounds
        internal virtual double[] Confidence(double level)
        {
            // Two-sided quantile: level 0.95 gives prob 0.975 and z of about 1.96.
            double prob = 1.0 - (1.0 - level) / 2.0;
            double z = NormalDistribution.InverseDistributionFunction(prob, 0, 1);
            // Each width is z times the square root of that step's Loo error; for example, error 4
            // at 95% gives about 3.92.
            return LoocvErrors.Select(v => z * System.Math.Sqrt(v)).ToArray();
        }
        #endregion

        #region shell       

        protected virtual ForecastSeries InitSeries(IEnumerable<double> forecast, int ahead, double level)
        {
            ForecastSeries result = new ForecastSeries();
            result.MASE = MaseAhead.Take(ahead);
            result.MAE = MaeAhead.Take(ahead);
            result.MAPE = MapeAhead.Take(ahead);
            // Both bounds receive the same sequence of widths, cut to the first ahead steps like
            // the error arrays.
            result.UpperConfidence = result.LowerConfidence = Confidence(level).Take(ahead);            
            result.Forecasted = forecast;
            return result;
        }

        #endregion

        public override string ToString()
        {
            return this.GetType().Name + ";" + preprocess.d + ";" + preprocess.D;
        }
        #region Serialization
        public Model()
        {
        }

        protected Model(SerializationInfo info, StreamingContext context): base()
        {
            // Read as Int16 to match GetObjectData, which narrows both values to short; keys and
            // types must stay paired between the two methods.
            ahead = info.GetInt16("ahead");
            period = info.GetInt16("period");
            forcePositive = info.GetBoolean("positive");
            preprocess = (DataPreprocess)info.GetValue("preprocess", typeof(DataPreprocess));
            LoocvErrors = (double[])info.GetValue("loo", typeof(double[]));
            MaseAhead = (double[])info.GetValue("mase", typeof(double[]));
            MaeAhead = (double[])info.GetValue("mae", typeof(double[]));
            MapeAhead = (double[])info.GetValue("mape", typeof(double[]));
            warnings = info.GetUInt32("warnings");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ahead", (short)ahead);
            info.AddValue("period", (short)period);
            info.AddValue("positive", forcePositive);
            // Written with its runtime type, so a subclass of DataPreprocess is stored as that
            // subclass.
            info.AddValue("preprocess", preprocess, preprocess.GetType());
            info.AddValue("loo", LoocvErrors, typeof(double[]));
            info.AddValue("mase", MaseAhead, typeof(double[]));
            info.AddValue("mae", MaeAhead, typeof(double[]));
            info.AddValue("mape", MapeAhead, typeof(double[]));
            info.AddValue("warnings", warnings);
        }
        #endregion
        internal DataPreprocess Preprocess => preprocess;
        /// <summary>
        /// Splits a time series into its covariates and observations and hands both to the
        /// three-argument Forecast.
        /// </summary>
        public virtual ForecastSeries Forecast(ITimeSeries newData, double level = 0.95)
        {
            return Forecast(newData.Covariates, newData.Observations, level);
        }
    }
  
}
