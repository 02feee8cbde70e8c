/*
 * Logs the horse the window currently targets: its header name, the raw floats of its mount blob
 * and the spawn percentage. For each stat it then logs the value, range, spawn range, spawn score
 * and weight, using HorseRating's calculations. A static set of entities limits each horse to one
 * dump per process. Any exception becomes a warning, so the caller goes on.
 */
using System;
using System.Collections.Generic;
using ProjectM.UI;
using Unity.Entities;

namespace HorseAppraiser
{
    /// <summary>
    /// Writes the raw stat data of each inspected horse to the log, once per horse.
    /// </summary>
    internal static class DebugDump
    {
        /// <summary>
        /// The set is static and never cleared here, so it grows by one entry per distinct horse
        /// inspected.
        /// </summary>
        private static readonly HashSet<Entity> _logged = new HashSet<Entity>();

        public static void TryLog(MountSubMenu window, StatInput[] stats, float spawnPercentage)
        {
            // A diagnostic must never break the window, so anything that throws is only logged.
            try
            {
                Entity horse = HorseLookup.GetMenuHorse(out World clientWorld);
                // Add returns false for an entity already present, so a repeat inspection logs
                // nothing. The entity is recorded before logging, so a dump that fails part-way is
                // not retried.
                if (!_logged.Add(horse)) return;

                var log = HorseAppraiserPlugin.Log;
                string name = window != null ? TextDecorator.GetPlainText(window.HeaderText) : "(no window)";
                // With no client world, or when TryGetBlob fails, the blob is logged as '(none)'.
                string blob = clientWorld != null && HorseLookup.TryGetBlob(clientWorld.EntityManager, horse, out var floats)
                    ? string.Join(", ", floats)
                    : "(none)";
                log.LogInfo($"[Stats] Horse '{name}' {horse}: blob=[{blob}] spawnPercentage={spawnPercentage:0.###}");

                foreach (var stat in stats)
                {
                    HorseRating.GetSpawnRange(stat.Data, spawnPercentage, out float min, out float max);
                    log.LogInfo($"[Stats]   {stat.Entry?.name}: value={stat.Data.Value:0.###} " +
                        $"range=({stat.Data.ValueRange.x:0.###}, {stat.Data.ValueRange.y:0.###}) spawnRange=({min:0.###}, {max:0.###}) " +
                        $"score={HorseRating.GetSpawnScore(stat.Data, spawnPercentage):0.#} weight={stat.Weight:0.#}");
                }
            }
            catch (Exception ex)
            {
                HorseAppraiserPlugin.Log.LogWarning($"Debug dump failed: {ex.Message}");
            }
        }
    }
}
