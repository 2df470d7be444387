/*
 * Defines an exception for having too little data, and a Zero model that forecasts 0 for every
 * step ahead. The model fits nothing. Its constructor only sets a competition score from the
 * training values. Its forecast, metrics and outliers are fixed values, and serialization is left
 * to the base Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extreme.Statistics;
using BeamCommon;
using System.Runtime.Serialization;

namespace BeamForecasting2.Smooth.Models
{
    class NoDataException : Exception
    {
        public NoDataException() { }
        /// <summary>
        /// The count is put into the message as given; a count of 3 gives "Only 3".
        /// </summary>
        public NoDataException(double count)
            : base("Only " + count)
        {

        }
    }

    [Serializable]
    class Zero : Model, ISerializable
    {
        internal Zero(DataPreprocess preprocessor, IEnumerable<double> training, int sampling, int ahead, bool positive)
            : base(preprocessor, null, ahead, sampling, positive)
        {
            int count = training.Count();
            // Average throws on an empty sequence, so with no training values the score is set to
            // positive infinity instead.
            if (count == 0)
            {
                SetCompetitionLoo(double.PositiveInfinity);
                return;
            }
            // The mean of the squares is the mean squared error of always predicting zero;
            // training {1, -3} gives (1 + 9) / 2 = 5.
            double mean = training.Average(a => a * a);
            SetCompetitionLoo(mean);
        }

        public override IEnumerable<bool> Outliers()
        {
            // An empty array, so no point is ever flagged.
            return new bool[0];
        }

        internal override void Freeze()
        {
        }

        public override ForecastSeries Forecast(IEnumerable<ICovariate> X, IEnumerable<double> Y, double confidence)
        {
            // Builds a series of Ahead zeros at the requested confidence; X and Y are not read.
            return InitSeries(Enumerable.Repeat(0.0, Ahead), Ahead, confidence);
        }

        protected override void StoreAE()
        {
            AE = null;
        }

        protected override void CustomPostSelection(IEnumerable<double> originalY, IEnumerable<IEnumerable<double>> originalX)
        {
            // MAE, MAPE and LOO are NaN for each of the Ahead horizons, while MASE is fixed at 1.0
            // per horizon.
            SetMae(Enumerable.Repeat(double.NaN, Ahead));
            SetMase(Enumerable.Repeat(1.0, Ahead));
            SetMape(Enumerable.Repeat(double.NaN, Ahead));
            SetLoo(Enumerable.Repeat(double.NaN, Ahead));
        }

        public override string ToString()
        {
            return base.ToString();
        }

        protected override void ComputeOutliers()
        {
            return;
        }

        protected override string CustomModelInfo()
        {
            return "Zero";
        }

        /// <summary>
        /// The class has no fields of its own, so the base class restores all state.
        /// </summary>
        protected Zero(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
