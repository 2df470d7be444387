/*
 * Builds a forecasting model in two steps. Init stores the series and the forecast horizon, and
 * Train then runs the observations through a Trim step, wraps that step in a preprocessing
 * pipeline and returns a frozen Zero model.
 */
using System.Collections.Generic;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth.Preprocess;
using BeamCommon;

namespace BeamForecasting2.Discontinued{
    public class ZeroBuilder : IModelBuilder{

        private ITimeSeries series;
        private int ahead;

        /// <summary>
        /// The trim flag is not used here. Train reads the stored series, so Init must run first.
        /// </summary>
        public void  Init(ITimeSeries series, int ahead, bool trim = true) {
            this.series = series;
            this.ahead = ahead;
        }

        public IEnumerable<double> Y {
            get {
                return series.Observations;
            }
            // Assignments are discarded, so Y always reads the series observations.
            set {

            }
        }

        public IModel Train() {
            Trim trimPrep = new Trim();
            IEnumerable<double> tail = trimPrep.Init(Y);
            DataPreprocess preprocess = new DataPreprocess(series.Sampling);
            preprocess.AddFilter( trimPrep);
                                                //nota: periodo = 0
            Smooth.Models.Zero retVal = new Smooth.Models.Zero(preprocess, tail, 0, ahead, false);

            // PostSelection gets the full observations, not the trimmed tail.
            retVal.PostSelection(Y, null, false);
            retVal.Freeze();
            return retVal;
        }
    }
}
