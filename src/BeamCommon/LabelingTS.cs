/*
 * Names the kind of series a caller labels its data as.
 */
namespace BeamCommon
{
    public static class LabelingTS
    {
        public enum Labels
        {
            smooth,
            intermittent,
            discontinued
        }
    }
}
