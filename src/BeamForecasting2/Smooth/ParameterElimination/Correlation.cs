/*
 * Picks the variable to eliminate by passing the model and the active mask unchanged to the
 * inherited full correlation selection.
 */
using Extreme.Statistics;

namespace BeamForecasting2.Smooth.ParameterElimination
{
	internal class Correlation : EliminationStrategy
	{
        public override Variable GetLoser(LinearRegressionModel model, bool[] active)
		{
            return GetCorrelationLoserFull(model, active);
        }
    }
}
