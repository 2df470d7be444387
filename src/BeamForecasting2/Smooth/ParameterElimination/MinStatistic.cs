/*
 * Chooses which unlocked regression variable to drop by the smallest absolute test statistic. NaN
 * returns null, a unique minimum wins, a tie across all unlocked parameters defers to
 * GetCorrelationLoser, and a partial tie is settled at random with a fixed seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extreme.Statistics;

namespace BeamForecasting2.Smooth.ParameterElimination
{
   public class MinStatistic : EliminationStrategy
   {
      private Random random = new Random(0);

      public
      override
      Variable GetLoser(LinearRegressionModel model, bool[] active)
      {
         List<Variable> result = new List<Variable>();
         double minStatistic = double.PositiveInfinity;
         int count = 0;

         foreach (Parameter p in model.Parameters)
         {
            if (!IsLocked(model, p.Variable))
            {
               double v = Math.Abs(p.Statistic);
               if (double.IsNaN(v))
                  return null;

               count++;
               if (v < minStatistic)
               {
                  minStatistic = v;
                  result.Clear();
                  result.Add(p.Variable);
               }
               else
                  if (v == minStatistic)
                     result.Add(p.Variable);
            }
         }

         if (result.Count() == 1)
            return result.First();

         // For example, statistics -2, 2 and 2 on three unlocked parameters all become 2, so count
         // and result both equal 3 and correlation decides.
         if (count > 0 && result.Count() == count)
            return GetCorrelationLoser(model, active);

         if (result.Count() > 1)
            return result.ElementAt(random.Next(result.Count));

         return null;
      }
   }
}
