using Extreme.Statistics;
using BeamCommon;
using Extreme.Mathematics;
using BeamForecasting2.Smooth.CovariateGenerator;


using BeamForecasting2.Smooth.Preprocess;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth
{
   /// <summary>
   /// Indicates if Seasonal Difference is known to exists or not.
   /// </summary>
   public
   enum SeasonalDiff
   {
      /// <summary>
      /// Either test or the user had indicated SD.
      /// </summary>
      YES,
      /// <summary>
      /// Either test or the user had indicated No SD.
      /// </summary>
      NO,
      /// <summary>
      /// User has not indicated and test was inconclusive.
      /// </summary>
      COMPETE
   }
}
