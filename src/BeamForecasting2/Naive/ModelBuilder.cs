/*
 * Builds the baseline model. Train passes Y through a Trim filter recorded in a DataPreprocess and
 * then picks a model: Zero for an empty tail, non-seasonal Naive when seasonality is off or the
 * tail is shorter than one period, and seasonal Naive otherwise. Init must run first, and its trim
 * argument is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth.Preprocess;
using BeamCommon;


namespace BeamForecasting2.Naive {
    public class ModelBuilder : IModelBuilder {
        bool noSeasonal;

        public ModelBuilder(bool noSeasonal) {
            this.noSeasonal = noSeasonal;
        }

        private IEnumerable<double> _Y;
        private ITimeSeries series;
        private int ahead;


        public void Init(ITimeSeries series, int ahead, bool trim = true) {
            Y = series.Observations;
            this.series = series;
            this.ahead = ahead;
        }

        public IEnumerable<double> Y {
            get {
                return _Y;
            }
            set {
                _Y = value;
            }
        }

        public IModel Train() {

            BeamForecasting2.Smooth.DataPreprocess pre = new BeamForecasting2.Smooth.DataPreprocess(series.Sampling);
            Trim trimpre = new Trim();
            IEnumerable<double> tail = trimpre.Init(Y);
            pre.AddFilter(trimpre);
            int count = tail.Count();
            Model retVal=null;
            if (count == 0) {
                retVal = new Smooth.Models.Zero(pre, tail, series.Sampling.Period, ahead, series.PositiveForecasts); 
            } else if (noSeasonal || count < series.Sampling.Period) {
                retVal = new Smooth.Models.Naive(pre, tail, series.Sampling.Period, ahead, false, series.PositiveForecasts, false, 0);
            } else {
                retVal = new Smooth.Models.Naive(pre, tail, series.Sampling.Period, ahead, true, series.PositiveForecasts,false,0);
            }

            // PostSelection receives the untrimmed Y, not the filtered tail.
            retVal.PostSelection(Y, null, false);
            retVal.Freeze();
            return retVal;
        }
    }
}
