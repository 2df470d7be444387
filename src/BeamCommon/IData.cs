/*
 * Lets a caller force one model through TimeSeriesContainer, or leave None so the factory chooses.
 */
namespace BeamCommon
{
    public interface IData
    {
        public enum ModelsEnum
        {
            /// <summary>No model is forced: the factory chooses.</summary>
            None,
            Naive,
            SeasonalNaive,
            Smooth
        }

        public class TimeSeriesContainer
        {
            public ModelsEnum ForcedModel { get; set; }
        }
    }
}
