/*
 * Contract for reversible series transforms: Process returns state that Reverse uses to undo it,
 * Prepare transforms without state, Outliers and Weights carry per-point values across.
 */
using System.Collections.Generic;

namespace BeamForecasting2.Smooth.Preprocess
{
   internal
   interface Filter
   {
      IEnumerable<double> Process(IEnumerable<double> Y, out List<double> history);

      IEnumerable<double> Reverse(IEnumerable<double> Y, List<double> history = null);

      IEnumerable<double> Prepare(IEnumerable<double> Y);

      IEnumerable<bool> Outliers(IEnumerable<bool> input);

      IEnumerable<double> Weights(IEnumerable<double> weights);
   }
}
