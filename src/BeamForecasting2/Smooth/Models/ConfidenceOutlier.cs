namespace BeamForecasting2.Smooth.Models
{
   /// <summary>
   /// Selects how outliers from recomputed fits are taken into account.
   /// </summary>
   enum ConfidenceOutlier
   {
      // do not take outliers into account
      NONE,

      // only if some of the recomputed did not generate outliers.
      REUSE,

      // when all the recomputed generated outliers.
      RECOMPUTE
   }
}
