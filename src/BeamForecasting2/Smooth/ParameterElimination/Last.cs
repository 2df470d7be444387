using System.Linq;
using Extreme.Statistics;


namespace BeamForecasting2.Smooth.ParameterElimination
{
   /// <summary>
   /// Loser is the last variable according to the order of the parameters.
   /// </summary>
   public class Last : EliminationStrategy
   {
      public
      override
      Variable GetLoser(LinearRegressionModel model, bool[] active)
      {
         // Throws InvalidOperationException when every independent variable is locked.
         return model.IndependentVariables.Last(p => !IsLocked(model, p));
      }
   }
}
