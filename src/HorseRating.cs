/*
 * Decorates the three mount stats in the horse window. Each gets a color, a percentage of its
 * maximum and an invisible width padding, and the window header gets an overall rating; the class
 * also builds the legend text. Apply reloads changed config and scores each stat against its spawn
 * range. It then decorates the value and max labels through TextDecorator, moves the bonus label
 * and resizes the column, and finally writes or restores the header. Every decoration that is
 * turned off goes through TextDecorator.Restore, so config changes take effect on the next call.
 */
using ProjectM;
using System.Collections.Generic;
using ProjectM.UI;
using UnityEngine;
using System.Text.RegularExpressions;

namespace HorseAppraiser
{
    internal static class HorseRating
    {
        public static void Apply(Component container, MountStatEntry maxSpeed, MountStatEntry acceleration, MountStatEntry rotationSpeed, MountStatEntry.Data maxSpeedData, MountStatEntry.Data accelerationData, MountStatEntry.Data rotationSpeedData, bool scoreByUpgradeProgress)
        {
            // Runs first so every setting read below comes from the latest config file.
            HorseAppraiserPlugin.CheckConfigReload();

            var stats = new[]
            {
                new StatInput { Entry = maxSpeed, Data = maxSpeedData, Weight = HorseAppraiserPlugin.ConfigWeightMaxSpeed.Value },
                new StatInput { Entry = acceleration, Data = accelerationData, Weight = HorseAppraiserPlugin.ConfigWeightAcceleration.Value },
                new StatInput { Entry = rotationSpeed, Data = rotationSpeedData, Weight = HorseAppraiserPlugin.ConfigWeightRotationSpeed.Value },
            };

            MountSubMenu window = null;
            try { window = container.GetComponentInParent<MountSubMenu>(); } catch { }

            // With scoreByUpgradeProgress the spawn range covers the whole minimum-to-maximum
            // range, so the score shows progress towards the absolute maximum.
            float spawnPercentage = scoreByUpgradeProgress ? 1f : HorseLookup.GetSpawnPercentage();

            if (HorseAppraiserPlugin.ConfigDebugLogging.Value)
                DebugDump.TryLog(window, stats, spawnPercentage);

            bool enabled = HorseAppraiserPlugin.ConfigEnabled.Value;
            float totalPercentOfMax = 0f;
            float totalScore = 0f;
            float weightedTotal = 0f;
            float weightSum = 0f;
            int counted = 0;

            foreach (var stat in stats)
            {
                // A missing entry is left out of both averages and out of the weighted sum.
                if (stat.Entry == null) continue;

                float percentOfMax = GetPercentOfMax(stat.Data);
                float score = GetSpawnScore(stat.Data, spawnPercentage);
                string color = GetColor(score);

                totalPercentOfMax += percentOfMax;
                totalScore += score;
                counted++;
                // A zero-weight stat still counts toward the unweighted averages, but not toward
                // the weighted score.
                if (stat.Weight > 0f)
                {
                    weightedTotal += score * stat.Weight;
                    weightSum += stat.Weight;
                }

                bool colorStats = enabled && HorseAppraiserPlugin.ConfigColorStats.Value;
                bool showPercent = enabled && HorseAppraiserPlugin.ConfigShowStatPercent.Value;
                // The <alpha=#00> tag makes the following dots transparent, so they take up width
                // after the value without being seen. There is one dot normally and two when the
                // value or its maximum reaches 10.
                bool wideSpacing = stat.Data.Value >= 10f || stat.Data.ValueRange.y >= 10f;
                // A percentage that rounds to 100 or more is one digit wider, so the max label
                // gets a second leading space.
                bool threeDigitPercent = Mathf.RoundToInt(percentOfMax) >= 100;
                int slashGap = 1 + (threeDigitPercent ? 1 : 0);
                string slashPadding = showPercent ? new string(' ', slashGap) : string.Empty;
                string valuePadding = showPercent ? (wideSpacing ? "<alpha=#00>.." : "<alpha=#00>.") : string.Empty;

                // Color tags are stripped before recoloring so only the stat color shows. The
                // padding is appended even when coloring is off.
                if (colorStats || showPercent)
                    TextDecorator.Decorate(stat.Entry.ValueText,
                        text => (colorStats ? Colorize(StripColor(text), color) : text) + valuePadding);
                else
                    TextDecorator.Restore(stat.Entry.ValueText);

                if (showPercent)
                {
                    string suffix = "  " + Colorize(FormatPercent(percentOfMax), color);
                    TextDecorator.Decorate(stat.Entry.MaxValueText, text => slashPadding + text + suffix);
                }
                else
                    TextDecorator.Restore(stat.Entry.MaxValueText);

                // The secondary value line moves below the pair while percentages are shown.
                var bonus = stat.Entry.AdditionalValueText;
                // A hidden bonus label gets false here, so it stays at, or returns to, its
                // captured placement.
                bool bonusVisible = bonus != null && bonus.gameObject.activeSelf;
                BonusText.Update(bonus, showPercent && bonusVisible);
                StatColumns.Update(stat.Entry, showPercent);
            }

            // Stat labels are decorated even when no enclosing MountSubMenu is found; only the
            // header rating needs the window.
            if (window == null) return;

            // The check counted > 0 keeps the averages from dividing by zero, and a weight sum of
            // zero passes -1 to mean no weighted score. Example: scores 80, 50 and 20 with weights
            // 10, 5 and 0 give (800 + 250) / 15 = 70.
            string ratingText = enabled && HorseAppraiserPlugin.ConfigShowOverallRating.Value && counted > 0
                ? FormatOverall(totalPercentOfMax / counted, totalScore / counted,
                    weightSum > 0f ? weightedTotal / weightSum : -1f, GetDecimalSeparator(stats))
                : null;

            if (ratingText != null)
            {
                string suffix = "  " + ratingText;
                TextDecorator.Decorate(window.HeaderText, text => text + suffix);
            }
            else
                TextDecorator.Restore(window.HeaderText);
        }

        /// <summary>
        /// The percentage is colored by the unweighted average score, and the 0-10 part by the
        /// weighted score. When there is no weighted score, Both shows only the percentage and the
        /// score-only style returns null, so Apply restores the header.
        /// </summary>
        private static string FormatOverall(float percentOfMax, float unweightedScore, float weightedScore, string decimalSeparator)
        {
            string prefix = HorseAppraiserPlugin.ConfigOverallPrefix.Value;

            string prepend(string text) => string.IsNullOrEmpty(prefix) ? text : prefix + " " + text;

            string percentText = Colorize(FormatPercent(percentOfMax), GetColor(unweightedScore));

            switch (HorseAppraiserPlugin.ConfigOverallRatingStyle.Value)
            {
                case OverallRatingStyle.PercentOfMax:
                    return Colorize(prepend(FormatPercent(percentOfMax)), GetColor(unweightedScore));

                // In Both, the prefix goes in front of the score, not in front of the percentage.
                case OverallRatingStyle.Both:
                    if (weightedScore < 0f) return percentText;
                    return percentText + "  " + Colorize(prepend(FormatScore10(weightedScore, decimalSeparator)), GetColor(weightedScore));

                default:
                    return weightedScore < 0f ? null : Colorize(prepend(FormatScore10(weightedScore, decimalSeparator)), GetColor(weightedScore));
            }
        }

        /// <summary>
        /// Returns null when the mod or the legend is off, or when no line applies. The percentage
        /// line also appears when a rating style includes a percentage.
        /// </summary>
        public static string BuildLegendText()
        {
            if (!HorseAppraiserPlugin.ConfigEnabled.Value || !HorseAppraiserPlugin.ConfigShowLegend.Value)
                return null;

            bool hasRating = HorseAppraiserPlugin.ConfigShowOverallRating.Value;
            var style = HorseAppraiserPlugin.ConfigOverallRatingStyle.Value;

            var lines = new List<string>();
            if (HorseAppraiserPlugin.ConfigColorStats.Value)
            {
                lines.Add($"{LegendLabel("Stat Color")} position within the spawn range " +
                    $"({Colorize("weak", HorseAppraiserPlugin.ConfigColorBad.Value)} / " +
                    $"{Colorize("average", HorseAppraiserPlugin.ConfigColorMid.Value)} / " +
                    $"{Colorize("strong", HorseAppraiserPlugin.ConfigColorGood.Value)} roll)");
            }

            if (HorseAppraiserPlugin.ConfigShowStatPercent.Value || (hasRating && style != OverallRatingStyle.Score10))
            {
                lines.Add(LegendLabel("% Values") + " share of the absolute maximum (reachable via stable upgrades)");
            }

            if (hasRating && style != OverallRatingStyle.PercentOfMax)
            {
                string prefix = HorseAppraiserPlugin.ConfigOverallPrefix.Value;
                string label = string.IsNullOrEmpty(prefix) ? "Rating" : prefix;
                lines.Add(LegendLabel(label) + " your weighted rating, 0-10 (weights in the config)");
            }

            return lines.Count == 0 ? null : "<line-height=100%><size=85%>" + string.Join("\n", lines) + "</size>";
        }

        private static string LegendLabel(string label)
        {
            // Re-declaring the size keeps the marker readable at a different (percentage based) scale.
            return "<size=100%><b>" + label + ":</b></size>";
        }

        /// <summary>
        /// The score is on a 0-100 scale. Example: 63.2 rounds to 63 and prints as 6.3 / 10, or 6,3
        /// / 10 with a comma separator. Scores of 99.5 and up print as 10 / 10, with no decimal.
        /// </summary>
        private static string FormatScore10(float score, string decimalSeparator)
        {
            float rounded = Mathf.Round(score) / 10f;
            if (rounded >= 10f) return "10 / 10";
            return rounded.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture).Replace(".", decimalSeparator) + " / 10";
        }

        /// <summary>
        /// Takes the separator from the first stat value label that holds a comma or a dot, so the
        /// score matches the game's number format. Falls back to a dot when none does.
        /// </summary>
        private static string GetDecimalSeparator(StatInput[] stats)
        {
            foreach (var stat in stats)
            {
                string plain = TextDecorator.GetPlainText(stat.Entry?.ValueText);
                if (plain.Contains(",")) return ",";
                if (plain.Contains(".")) return ".";
            }
            return ".";
        }

        /// <summary>
        /// Example: a value of 8 with a maximum of 10 gives 80. A maximum of zero or less gives 0,
        /// and the result is capped at 999.
        /// </summary>
        private static float GetPercentOfMax(MountStatEntry.Data data)
        {
            float max = data.ValueRange.y;
            if (max <= 0f) return 0f;
            return Mathf.Clamp(data.Value / max * 100f, 0f, 999f);
        }

        /// <summary>
        /// The rolled spawn value lies between the stat's minimum and the point that lies the
        /// spawn percentage (0..1) of the way towards its absolute maximum.
        /// </summary>
        public static void GetSpawnRange(MountStatEntry.Data data, float spawnPercentage, out float min, out float max)
        {
            // Example: a range of 5 to 10 with a spawn percentage of 0.95 gives a spawn range of 5
            // to 9.75.
            min = data.ValueRange.x;
            max = min + (data.ValueRange.y - min) * spawnPercentage;
        }

        /// <summary>Position within the spawn range, 0 (lowest possible roll) to 100 (best possible roll).</summary>
        public static float GetSpawnScore(MountStatEntry.Data data, float spawnPercentage)
        {
            GetSpawnRange(data, spawnPercentage, out float min, out float max);
            // An empty or inverted range, for example with a spawn percentage of 0, counts as a
            // perfect roll. Values past the spawn maximum clamp to 100. Example: a value of 8 in
            // the range 5 to 9.75 scores 3 / 4.75, about 63.2.
            if (max <= min) return 100f;
            return Mathf.Clamp01((data.Value - min) / (max - min)) * 100f;
        }

        private static string GetColor(float score)
        {
            // A score equal to a threshold gets the higher color; with the defaults, 63.2 is mid.
            if (score >= HorseAppraiserPlugin.ConfigGoodScore.Value) return HorseAppraiserPlugin.ConfigColorGood.Value;
            if (score >= HorseAppraiserPlugin.ConfigMidScore.Value) return HorseAppraiserPlugin.ConfigColorMid.Value;
            return HorseAppraiserPlugin.ConfigColorBad.Value;
        }

        private static string FormatPercent(float percent)
        {
            // Rounds to a whole number with invariant formatting, so 87.4 becomes 87%.
            return Mathf.RoundToInt(percent).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        }

        private static string Colorize(string text, string color)
        {
            // With stat coloring off, the header rating and the legend also stay uncolored.
            if (!HorseAppraiserPlugin.ConfigColorStats.Value || string.IsNullOrEmpty(color))
                return text;
            return $"<color={color}>{text}</color>";
        }

        /// <summary>
        /// Matches opening and closing color tags, with or without attributes, in any letter case.
        /// </summary>
        private static readonly Regex ColorTagRegex = new Regex(@"</?color[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static string StripColor(string text) =>
            string.IsNullOrEmpty(text) ? text : ColorTagRegex.Replace(text, string.Empty);
    }
}
