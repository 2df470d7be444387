/*
 * Tracks a covariate count and how many remain; both start at the constructor's count.
 */
namespace BeamForecasting2.Smooth.ParameterElimination
{
   internal class CovariateUsage
   {
      public int Survivors;
      public int Size;

      public CovariateUsage(int count)
      {
         Survivors = count;
         Size = count;
      }
   }
}
