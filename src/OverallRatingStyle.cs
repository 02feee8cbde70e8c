namespace HorseAppraiser
{
    /// <summary>
    /// How the overall rating is shown in the window header.
    /// </summary>
    public enum OverallRatingStyle
    {
        /// <summary>The weighted rating from 0 to 10, e.g. '5,0 / 10'.</summary>
        Score10,
        /// <summary>The plain average percentage of the stat maximums, e.g. '87%'.</summary>
        PercentOfMax,
        /// <summary>PercentOfMax followed by Score10.</summary>
        Both,
    }
}
