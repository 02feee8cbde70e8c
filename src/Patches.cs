using HarmonyLib;
using ProjectM;
using ProjectM.UI;

namespace HorseAppraiser
{
    /// <summary>
    /// Decorates the horse window each time the game refreshes its stats.
    /// </summary>
    [HarmonyPatch(typeof(MountFeedableContainer), nameof(MountFeedableContainer.UpdateStats))]
    internal static class UpdateStatsPatch
    {
        private static void Postfix(MountFeedableContainer __instance, MountStatEntry.Data maxSpeed,
            MountStatEntry.Data acceleration, MountStatEntry.Data rotationSpeed, bool showUpgradeProgress)
        {
            HorseRating.Apply(__instance, __instance.MaxSpeedEntry, __instance.AccelerationEntry, __instance.RotationSpeedEntry,
                maxSpeed, acceleration, rotationSpeed, showUpgradeProgress);
            if (HorseAppraiserPlugin.ConfigDebugLogging.Value)
                Legend.LogLayoutOnce(__instance, __instance.DescriptionText);
            Legend.Update(__instance, HorseRating.BuildLegendText());
        }
    }

    /// <summary>
    /// Decorates a tracked label again as soon as the game writes it, from the game's new text.
    /// Our own writes pass through here too; TextDecorator ignores them while it applies.
    /// </summary>
    [HarmonyPatch(typeof(LocalizedText), nameof(LocalizedText.ForceSet))]
    internal static class ForceSetPatch
    {
        private static void Postfix(LocalizedText __instance)
        {
            if (TextDecorator.IsTracked(__instance.Pointer))
                TextDecorator.Reapply(__instance);
        }
    }
}
