/*
 * Builds the intermittent-demand model. Init copies the observations, horizon, sign setting and
 * trim flag, and Train, which needs Init first, fits an SBAModel with smoothing 0.25.
 */
using System.Collections.Generic;
using System.Linq;
using BeamForecasting2.Intermittent;
using BeamForecasting2.Smooth.Models;
using Extreme.Statistics.Distributions;
using BeamCommon;

namespace BeamForecasting2.Intermittent {
    class ModelBuilder : IModelBuilder {
        private int ahead;

        private IEnumerable<double> _Y;
        private bool positiveForecasts;

        public IEnumerable<double> Y {
            get {
                return _Y;
            }
            set {
                _Y = value;
            }
        }
        public void Init(ITimeSeries series, int ahead, bool doTrim = true) {
            trim = doTrim;
            this.ahead = ahead;
            _Y = series.Observations;
            positiveForecasts = series.PositiveForecasts;
        }

        public IModel Train() {
            // With trim on, leading zeros are dropped so fitting starts at the first demand, and
            // an all-zero series leaves an empty tail.
            IEnumerable<double> tail = trim ? _Y.SkipWhile(a => a == 0) : _Y;
            double smooth = 0.25;
            BeamForecasting2.Intermittent.SBAModel model = new SBAModel(smooth, positiveForecasts);
            model.Train(ahead, tail);
            return model;
        }

        private bool trim = true;
    }
}
