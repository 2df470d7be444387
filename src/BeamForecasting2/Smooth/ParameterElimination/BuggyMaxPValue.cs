/*
 * Picks a regression variable to drop by scanning the fitted parameters and skipping locked ones.
 * It returns null when none qualifies, and it never reads the active mask.
 */
using System;
using Extreme.Statistics;

namespace BeamForecasting2.Smooth.ParameterElimination
{
    [Obsolete("This is not to be used anymore")]
	public class BuggyMaxPValue : EliminationStrategy
	{
		public override Variable GetLoser(LinearRegressionModel model, bool[] active)
		{
			double maxPvalue = double.NegativeInfinity;
			Variable loserParam = null;
			foreach (Parameter param in model.Parameters)
			{
				if (param.PValue > maxPvalue && !IsLocked(model, param.Variable))
				{
					loserParam = param.Variable;
				}
			}
			return loserParam;
		}
    }
}
