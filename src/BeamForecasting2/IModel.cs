/*
 * Declares the contract for a trained forecasting model and its builder: Init takes a time series,
 * a horizon and a trim flag, and Train returns an IModel that exposes warning flags, error arrays,
 * outlier flags and forecasts at a confidence level defaulting to 0.95.
 */
using System;
using System.Collections.Generic;
using BeamCommon;
using System.Runtime.Serialization;

namespace BeamForecasting2
{
   /// <summary>
   /// Each code is a distinct power of two, so codes can be combined bitwise in a single uint such
   /// as Warnings.
   /// </summary>
   enum WarningCodes : int
   {
      ZERO_DATA = 1,
      NO_ERROR_DATA = 2,
      LIMITED_DATA_INTERNAL = 4,
      LIMITED_DATA = 8,
      SOME_ERRORS_PROJECTED = 16,
      LIMITED_MAPE = 32,
      SAR_LIMTED_ERROR_ESTIMATES = 64,
      OUTLIER_LIMITED_DATA = 128
   }

   public
   interface IModel : ISerializable
   {
      uint Warnings { get; }

      double[] MASE { get; }

      double[] MAE { get; }

      double[] MAPE { get; }       

      double[] MSE { get; }         


      ForecastSeries Forecast(double level = 0.95);

      ForecastSeries Forecast(IEnumerable<double> newY, double level = 0.95);

      ForecastSeries Forecast(IEnumerable<ICovariate> newX, IEnumerable<double> newY, double level = 0.95);
      
      ForecastSeries Forecast(ITimeSeries newData, double level = 0.95);
         
      IEnumerable<bool> Outliers();

      int Ahead { get; }
   }

   public
   interface IModelBuilder
   {
      void Init(ITimeSeries series, int ahead, bool trim = true);
      
      [Obsolete("Remove this in favour of Filtered Series")]
      IEnumerable<double> Y { get; set; }
      
      IModel Train();
   }
}
