/*
 * Base for model builders: Init stores the series and horizon for subclasses to use in Train, and
 * the trim flag it accepts is not stored.
 */
using System;
using System.Collections.Generic;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.Preprocess;
using BeamCommon;

namespace BeamForecasting2 {
    public abstract class AbstractModelBuilder : IModelBuilder {

        protected ITimeSeries series;
        protected int ahead;

        public abstract IModel Train();
        public virtual void Init(ITimeSeries series, int ahead, bool trim = true) {
            this.series = series;
            this.ahead = ahead;
        }
        /// <summary>
        /// Both accessors throw NotSupportedException, so subclasses reach the observations only
        /// through the stored series.
        /// </summary>
        public  IEnumerable<double> Y {
            get {
                throw new System.NotSupportedException();
            }
            set {
                throw new System.NotSupportedException();
            }
        }
    }
}
