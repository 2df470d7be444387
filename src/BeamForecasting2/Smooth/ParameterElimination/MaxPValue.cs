/*
 * Chooses which unlocked regression variable to drop by the largest p-value. A NaN p-value returns
 * null, a single maximum is returned directly, a tie across every unlocked parameter goes to
 * GetCorrelationLoser, and a partial tie is broken at random; null also results when no parameter
 * is unlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extreme.Statistics;

namespace BeamForecasting2.Smooth.ParameterElimination
{
   public class MaxPValue : EliminationStrategy
   {
      /// <summary>
      /// The fixed seed makes random tie-breaks come out in the same order for each new instance.
      /// </summary>
      private Random random = new Random(0);

      public
      override
      Variable GetLoser(LinearRegressionModel model, bool[] active)
      {
         double maxPValue = double.NegativeInfinity;
         List<NumericalVariable> result = new List<NumericalVariable>();
         int count = 0;
         foreach (Parameter p in model.Parameters)
         {
            if (!IsLocked(model, p.Variable))
            {
               if (double.IsNaN(p.PValue))
                  return null;

               if (p.PValue > maxPValue)
               {
                  maxPValue = p.PValue;
                  result.Clear();
                  result.Add(p.Variable as NumericalVariable);
               }
               else
                  if (p.PValue == maxPValue)
                     result.Add(p.Variable as NumericalVariable);

               count++;
            }
         }

         if (result.Count == 1)
            return result.First();

         if (count > 0 && result.Count == count)
            return GetCorrelationLoser(model, active);

         if (result.Count > 1)
            return result.ElementAt(random.Next(result.Count));

         return null;
      }
   }
}
