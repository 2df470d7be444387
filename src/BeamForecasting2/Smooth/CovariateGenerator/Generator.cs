/*
 * Internal contract for covariate generators: Prepare builds covariate series from Y and X, and
 * Generate produces values from new, already transformed data and an active mask.
 */
using System.Collections.Generic;

namespace BeamForecasting2.Smooth.CovariateGenerator
{
   internal interface Generator
   {
      int Size
      {
         get;
      }

      bool Group
      {
         get;
      }

      // already transformed
      IEnumerable<double> Generate(
         IEnumerable<double> newY, IEnumerable<IEnumerable<double>> newX,
         IEnumerable<bool> active);

      IEnumerable<IEnumerable<double>> Prepare(
         IEnumerable<double> Y,
         IEnumerable<IEnumerable<double>> X);
   }

}
