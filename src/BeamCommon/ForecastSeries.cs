/*
 * Carries a model's forecast, its confidence widths and its error measures. The three-argument
 * constructor fills the forecast, both widths and MASE, and leaves MAE and MAPE null.
 */
using System.Collections.Generic;

namespace BeamCommon
{
    /// <summary>
    /// A forecast with its confidence widths: the distances below and above the forecast.
    /// </summary>
    public class ForecastSeries
    {
        public IEnumerable<double> Forecasted { get; set; }

        public IEnumerable<double> UpperConfidence { get; set; }

        public IEnumerable<double> LowerConfidence { get; set; }

        public IEnumerable<double> MASE { get; set; }

        public IEnumerable<double> MAE { get; set; }

        public IEnumerable<double> MAPE { get; set; }

        public ForecastSeries()
        {
        }

        public ForecastSeries(double[] forecast, double[] confidence, double[] mase)
        {
            Forecasted = forecast;
            // One array serves as both widths, so the interval is symmetric around the forecast.
            UpperConfidence = LowerConfidence = confidence;
            MASE = mase;
        }
    }
}
