/*
 * Moves a stat's secondary value label below its row and back again. The first time a label is
 * seen, its anchors, pivot and position are recorded so the move can be undone exactly. Each call
 * chooses either the moved placement or the recorded one.
 */
using System.Collections.Generic;
using ProjectM.UI;
using UnityEngine;

namespace HorseAppraiser
{
    internal static class BonusText
    {
        /// <summary>
        /// The four RectTransform values that together decide where the label sits inside its
        /// parent.
        /// </summary>
        private struct Placement
        {
            public Vector2 AnchorMin;
            public Vector2 AnchorMax;
            public Vector2 Pivot;
            public Vector2 Position;
        }

        /// <summary>
        /// Keyed by the native pointer of the RectTransform. Each label therefore keeps the
        /// placement captured on its first call, even after it has been moved.
        /// </summary>
        private static readonly Dictionary<nint, Placement> _originals = new Dictionary<nint, Placement>();
        private static bool _logged = false;

        public static void Update(LocalizedText bonus, bool moveBelow)
        {
            var rect = bonus?.GetComponent<RectTransform>();
            if (rect == null) return;

            nint key = rect.Pointer;
            if (!_originals.TryGetValue(key, out var original))
            {
                original = new Placement
                {
                    AnchorMin = rect.anchorMin,
                    AnchorMax = rect.anchorMax,
                    Pivot = rect.pivot,
                    Position = rect.anchoredPosition,
                };
                _originals[key] = original;

                // Only the first label ever captured is logged, and only while debug logging is
                // on.
                if (!_logged && HorseAppraiserPlugin.ConfigDebugLogging.Value)
                {
                    _logged = true;
                    HorseAppraiserPlugin.Log.LogInfo($"[Layout] Bonus text: " +
                        $"parent={rect.parent?.name} " +
                        $"anchors=({rect.anchorMin.x:0.##},{rect.anchorMin.y:0.##})-({rect.anchorMax.x:0.##},{rect.anchorMax.y:0.##}) " +
                        $"pivot=({rect.pivot.x:0.##},{rect.pivot.y:0.##}) pos=({rect.anchoredPosition.x:0.#}, {rect.anchoredPosition.y:0.#}) " +
                        $"size=({rect.sizeDelta.x:0.#}, {rect.sizeDelta.y:0.#})");
                }
            }

            // Both anchors sit on the parent's bottom-left corner, with a top-left pivot and zero
            // offset. This puts the label's top-left corner on the parent's bottom-left corner, so
            // the label hangs just below the parent.
            var target = moveBelow
                ? new Placement
                {
                    AnchorMin = Vector2.zero,
                    AnchorMax = Vector2.zero,
                    Pivot = new Vector2(0f, 1f),
                    Position = Vector2.zero,
                }
                : original;
            // Each value is written only when it differs, so repeated calls with an unchanged
            // target leave the transform untouched.
            if (rect.anchorMin != target.AnchorMin) rect.anchorMin = target.AnchorMin;
            if (rect.anchorMax != target.AnchorMax) rect.anchorMax = target.AnchorMax;
            if (rect.pivot != target.Pivot) rect.pivot = target.Pivot;
            if (rect.anchoredPosition != target.Position) rect.anchoredPosition = target.Position;
        }
    }
}
