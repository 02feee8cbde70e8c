/*
 * Registers the mod with BepInEx, binds every setting in four config sections, and applies all
 * Harmony patches in the assembly. The settings are static fields, so the rating and layout code
 * reads them without a plugin instance; Load must have run before any of them is touched. The
 * class also records the config file's write time so CheckConfigReload can pick up edits while the
 * game runs. It also finds the client ECS world used to look up the menu horse.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using System;
using System.IO;
using UnityEngine;
using Unity.Entities;

namespace HorseAppraiser
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class HorseAppraiserPlugin : BasePlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id, so UnpatchSelf in Unload removes only the patches
        /// made under this id.
        /// </summary>
        public const string PluginGUID = "com.zenroVel.HorseAppraiser";
        public const string PluginName = "Horse Appraiser";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Assigned from the plugin's own BepInEx log in Load and shared by every class in the mod.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Stays null if the Harmony constructor throws; the null-conditional call in Unload allows
        /// for that.
        /// </summary>
        private  Harmony _harmony;

        // Visual settings
        public static ConfigEntry<bool> ConfigEnabled;
        public static ConfigEntry<bool> ConfigShowStatPercent;
        public static ConfigEntry<bool> ConfigColorStats;
        public static ConfigEntry<bool> ConfigShowOverallRating;
        /// <summary>
        /// The formatting switch treats Score10, and any value other than PercentOfMax and Both, as
        /// the score-only style.
        /// </summary>
        public static ConfigEntry<OverallRatingStyle> ConfigOverallRatingStyle;
        public static ConfigEntry<string> ConfigOverallPrefix;
        public static ConfigEntry<bool> ConfigShowLegend;
        /// <summary>
        /// Also gates the one-time layout logs in BonusText and StatColumns, and the per-horse dump
        /// in the rating code.
        /// </summary>
        public static ConfigEntry<bool> ConfigDebugLogging;

        // Rating
        public static ConfigEntry<float> ConfigWeightMaxSpeed;
        public static ConfigEntry<float> ConfigWeightAcceleration;
        public static ConfigEntry<float> ConfigWeightRotationSpeed;
        /// <summary>
        /// Both thresholds are compared against scores on a 0-100 scale. A score at or above
        /// GoodScore is good, at or above MidScore is mid, and anything lower is bad; with the
        /// defaults 67 and 34, a score of 50 is mid.
        /// </summary>
        public static ConfigEntry<float> ConfigGoodScore;
        public static ConfigEntry<float> ConfigMidScore;
        /// <summary>
        /// The color strings are placed as-is inside rich-text color tags.
        /// </summary>
        public static ConfigEntry<string> ConfigColorGood;
        public static ConfigEntry<string> ConfigColorMid;
        public static ConfigEntry<string> ConfigColorBad;

        // Hot-reload state
        private static float _lastConfigCheckTime = -1f;
        /// <summary>
        /// Minimum number of seconds of unscaled time between two checks of the file.
        /// </summary>
        private const float ConfigCheckInterval = 1f;
        private static ConfigFile _config;
        /// <summary>
        /// Stays MinValue if reading the time in Load fails. The first check then sees a different
        /// time and reloads.
        /// </summary>
        private static DateTime _configWriteTime = DateTime.MinValue;

        public override void Load()
        {
            Log = base.Log;
            _config = Config;

            ConfigEnabled = Config.Bind("General", "Enabled", true,
                "Enable or disable Horse Appraiser.");
            ConfigShowStatPercent = Config.Bind("General", "ShowStatPercent", true,
                "Show each stat as percentage of its maximum (e.g. '9,5  87%').");
            ConfigColorStats = Config.Bind("General", "ColorStats", true,
                "Color the stat values green/yellow/red depending on where they lie within the spawn range.");
            ConfigShowOverallRating = Config.Bind("General", "ShowOverallRating", true,
                "Show the weighted overall rating behind the horse name in the window header.");
            ConfigOverallRatingStyle = Config.Bind("General", "OverallRatingStyle", OverallRatingStyle.Both,
                "How the overall rating is shown. Score10 = rating from 0 to 10 based on where the stats lie within the spawn range (e.g. '5,0 / 10'). PercentOfMax = plain average percentage of the stat maximums (e.g. '87%'), not affected by the weights. Both = PercentOfMax followed by Score10.");
            ConfigOverallPrefix = Config.Bind("General", "OverallPrefix", "★",
                "Symbol or text shown in front of the overall rating. Leave empty for none.");
            ConfigShowLegend = Config.Bind("General", "ShowLegend", true,
                "Show a short explanation of the colors, percentages and rating at the bottom of the horse window.");
            ConfigDebugLogging = Config.Bind("General", "DebugLogging", false,
                "Write the raw stat data of every inspected horse and the horse window layout to the BepInEx log (once each).");

            ConfigWeightMaxSpeed = BindWeight("MaxSpeed", "Max Speed");
            ConfigWeightAcceleration = BindWeight("Acceleration", "Acceleration");
            ConfigWeightRotationSpeed = BindWeight("RotationSpeed", "Rotation Speed");
            ConfigGoodScore = Config.Bind("Thresholds", "GoodScore", 67f,
                "A stat counts as good (green) from this position within its spawn range, in percent (0 = lowest roll, 100 = best roll).");
            ConfigMidScore = Config.Bind("Thresholds", "MidScore", 34f,
                "A stat counts as mid (yellow) from this position within its spawn range, in percent. Below it is bad (red).");
            ConfigColorGood = Config.Bind("Colors", "Good", "#4CD964",
                "Color for good stats (hex).");
            ConfigColorMid = Config.Bind("Colors", "Mid", "#FFD60A",
                "Color for mid stats (hex).");
            ConfigColorBad = Config.Bind("Colors", "Bad", "#FF453A",
                "Color for bad stats (hex).");

            // Stores the starting write time so the first check does not reload an unchanged file.
            try { _configWriteTime = File.GetLastWriteTimeUtc(Config.ConfigFilePath); } catch { }

            try
            {
                // A failure here is only logged; Load carries on and the mod stays loaded without
                // patches.
                _harmony = new Harmony(PluginGUID);
                _harmony.PatchAll();
            }
            catch (Exception ex)
            {
                Log.LogError($"Harmony patching failed: {ex}");
            }

            Log.LogInfo($"{PluginName} v{PluginVersion} loaded successfully.");
        }

        /// <summary>
        /// All three weights share this description, a default of 10 and an acceptable range of 0
        /// to 10. Equal defaults make every stat count the same.
        /// </summary>
        private ConfigEntry<float> BindWeight(string key, string statName)
        {
            var description = new ConfigDescription(
                $"How much {statName} counts in the overall rating score shown behind the horse name " +
                $"(0 = ignored, 10 = full weight). Weights only affect the rating behind the star (e.g. '5,0 / 10'), " +
                $"not the single stat values, their colors or the overall percentage. Only the ratio between the weights matters, " +
                $"e.g. 10 / 5 / 5 makes Max Speed count twice as much as each other stat. Decimals are allowed but must use a dot (e.g. 7.5).",
                new AcceptableValueRange<float>(0f, 10f));
            return Config.Bind("Weights", key, 10f, description);
        }

        public override bool Unload()
        {
            _harmony?.UnpatchSelf();
            return true;
        }

        /// <summary>
        /// Reloads the config file once it has been edited, at most once per second.
        /// Called whenever a horse window is opened so no manual reload is needed.
        /// </summary>
        internal static void CheckConfigReload()
        {
            // Unscaled time keeps the throttle running while the game's time scale is paused or
            // slowed. Because the start value is -1, the first call always passes: any time is at
            // least one second past it.
            float now = Time.unscaledTime;
            if (now - _lastConfigCheckTime < ConfigCheckInterval) return;
            _lastConfigCheckTime = now;

            try
            {
                var writeTime = File.GetLastWriteTimeUtc(_config.ConfigFilePath);
                // An exact comparison rather than a newer-than test also triggers a reload when
                // the file gets an older time.
                if (writeTime == _configWriteTime) return;

                _config.Reload();
                // Reads the time again after Reload so the stored value matches the file as it
                // stands afterwards.
                _configWriteTime = File.GetLastWriteTimeUtc(_config.ConfigFilePath);
                Log.LogInfo("Config file changed, settings reloaded.");
            }
            catch (Exception ex)
            {
                // Errors, such as a missing file, are only logged. The throttle time was already
                // updated, so the next attempt waits another second.
                Log.LogWarning($"Config reload failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the first world whose name starts with "Client". Returns null when no world
        /// matches, when the world list is missing, or when the lookup throws.
        /// </summary>
        public static World GetClientWorld()
        {
            try
            {
                var worlds = World.s_AllWorlds;

                if (worlds != null)
                {
                    // This is how we safely iterate through an Il2CppSystem List
                    for (int i = 0; i < worlds.Count; i++)
                    {
                        World world = worlds[i];

                        if (world != null && world.Name.StartsWith("Client"))
                        {
                            return world;
                        }
                    }
                }
            }
            catch { }

            return null;
        }
    }
}
