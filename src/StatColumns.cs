/*
 * Widens each stat column of the horse window while percentages are shown, and otherwise puts back
 * the width the column had when first seen. Widths are cached per RectTransform pointer, so
 * repeated widening never compounds and restoring is exact. The layout is logged once, on the
 * first widening, when debug logging is on.
 */
using System;
using System.Collections.Generic;
using ProjectM.UI;
using UnityEngine;
using UnityEngine.UI;

namespace HorseAppraiser
{
    /// <summary>
    /// Stat entries sit in a HorizontalLayoutGroup that does not control their width. While
    /// percentages are shown, each column is widened to its share of the group's width (capped);
    /// otherwise the original width is restored.
    /// </summary>
    internal static class StatColumns
    {
        private static readonly Dictionary<nint, float> _originalWidths = new Dictionary<nint, float>();
        private static bool _logged = false;
        /// <summary>
        /// Upper limit for a widened column. A column that is already wider keeps its own width,
        /// because the target never drops below the original.
        /// </summary>
        private const float MaxColumnWidth = 170f;

        public static void Update(MountStatEntry entry, bool widen)
        {
            var rect = entry.transform.TryCast<RectTransform>();
            var parent = rect?.parent;
            var group = parent?.GetComponent<HorizontalLayoutGroup>();
            if (group == null || group.childControlWidth) return;

            nint key = rect.Pointer;
            if (!_originalWidths.TryGetValue(key, out float original))
            {
                original = rect.sizeDelta.x;
                _originalWidths[key] = original;
            }

            float target = original;
            if (widen)
            {
                // Only active children count, so hidden stat entries give their share to the
                // visible ones.
                int columns = 0;
                for (int i = 0; i < parent.childCount; i++)
                    if (parent.GetChild(i).gameObject.activeSelf) columns++;

                float available = parent.TryCast<RectTransform>()?.rect.width ?? 0f;

                if (columns > 0 && available > 0f)
                {
                    // Example: with a parent width of 600, padding of 10 and 10, spacing of 20 and
                    // three columns, inner is 600 - 20 - 40 = 540. That is 180 per column, capped
                    // to 170. Without a positive width or column count, the original width stays.
                    float inner = available - group.padding.left - group.padding.right
                        - group.spacing * (columns - 1);
                    target = Math.Max(original, Math.Min(MaxColumnWidth, inner / columns));
                }

                if (!_logged && HorseAppraiserPlugin.ConfigDebugLogging.Value)
                {
                    _logged = true;
                    HorseAppraiserPlugin.Log.LogInfo($"[Layout] Stat columns: parentWidth={available:0.#} columns={columns} spacing={group.spacing:0.#} " +
                        $"padding=({group.padding.left}, {group.padding.right}) original={original:0.#} target={target:0.#}");
                }
            }

            // The half-unit tolerance keeps near-equal widths from being rewritten on every call.
            if (Math.Abs(rect.sizeDelta.x - target) > 0.5f)
                rect.sizeDelta = new Vector2(target, rect.sizeDelta.y);
        }
    }
}
