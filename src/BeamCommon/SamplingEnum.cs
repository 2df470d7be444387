/*
 * Lists the supported samplings, and Period gives the periods in a year: 12 monthly, 4 quarterly,
 * and 1 for yearly or anything else.
 */
namespace BeamCommon
{
    public enum SamplingEnum
    {
        YEARLY,
        QUARTERLY,
        MONTHLY
    }

    public static class SamplingEnumExtensions
    {
        extension(SamplingEnum sampling)
        {
            /// <summary>The number of periods in a year.</summary>
            public int Period => sampling switch
            {
                SamplingEnum.MONTHLY => 12,
                SamplingEnum.QUARTERLY => 4,
                _ => 1
            };
        }
    }
}
