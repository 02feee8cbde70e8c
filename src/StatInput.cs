using ProjectM.UI;

namespace HorseAppraiser
{
    /// <summary>
    /// One stat as the game's refresh hands it over: its entry in the window, its data and its
    /// weight in the overall rating.
    /// </summary>
    internal struct StatInput
    {
        public MountStatEntry Entry;
        public MountStatEntry.Data Data;
        public float Weight;
    }
}
