/*
 * Picks a model builder in priority order: a forced model on the container wins, then covariates
 * force the smooth builder, and otherwise the series label decides.
 */
using System.Linq;
using BeamForecasting2.Discontinued;
using BeamForecasting2.Intermittent;
using BeamForecasting2.Naive;
using BeamForecasting2.Smooth;
using BeamCommon;

namespace BeamForecasting2 {
    public class ModelBuilderFactory {

        public static IModelBuilder GetModelBuilder(IData.TimeSeriesContainer container,ITimeSeries series) {

            // A null container skips the forced checks, and any other forced value falls through
            // to the series rules.
            if (container != null) {
                if (container.ForcedModel == IData.ModelsEnum.Naive)
                    return new BeamForecasting2.Naive.ModelBuilder(true);
                if (container.ForcedModel == IData.ModelsEnum.SeasonalNaive)
                    return new BeamForecasting2.Naive.ModelBuilder(false);
                if (container.ForcedModel == IData.ModelsEnum.Smooth)
                    return new BeamForecasting2.Smooth.ModelBuilder();
            }
            if (series.Covariates != null && series.Covariates.Any())
                return new BeamForecasting2.Smooth.ModelBuilder();
            switch (series.TsLabel) {
                case LabelingTS.Labels.discontinued:
                    return new ZeroBuilder();
                case LabelingTS.Labels.intermittent:
                    return new BeamForecasting2.Intermittent.ModelBuilder();
                // Every label except discontinued and intermittent gets the smooth builder.
                default:
                    return new BeamForecasting2.Smooth.ModelBuilder();
            }
        }
    }
}
