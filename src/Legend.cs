using System;
using System.Collections.Generic;
using ProjectM;
using ProjectM.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace HorseAppraiser;

/// <summary>
/// Supplementary text slotted in below the Description. Clone of the Description, same font and box, pushed below it.
/// </summary>
internal static class Legend
{
    private const string ObjectName = "HorseAppraiser_Legend";
    private const float TopMargin = 12f; // Gap below the Description in game units

    /// <summary>
    /// One cloned line per container, keyed by the container's native pointer.
    /// </summary>
    private static readonly Dictionary<IntPtr, TextMeshProUGUI> _legends = new();

    /// <summary>Shows the text under the container, or hides the line with null; re-creates a line a container swap left behind.</summary>
    public static void Update(MountFeedableContainer container, string text)
    {
        _legends.TryGetValue(container.Pointer, out var legend);
        // A wrapper whose native object was destroyed counts as absent, so a new clone is made
        // below.
        if (legend != null && legend.WasCollected) legend = null;

        if (text == null)
        {
            // Hidden rather than destroyed, so the same clone is reused when text returns.
            if (legend != null && legend.gameObject.activeSelf) legend.gameObject.SetActive(false);
            return;
        }

        if (legend == null)
        {
            legend = Create(container);
            if (legend == null) return;
            _legends[container.Pointer] = legend;
        }
        if (!legend.gameObject.activeSelf) legend.gameObject.SetActive(true);
        if (legend.text != text) legend.text = text;

        Position(container, legend);
    }

    /// <summary>The clone is bare: its LocalizedText is removed so only the plain text component remains.</summary>
    private static TextMeshProUGUI Create(MountFeedableContainer container)
    {
        var description = container.DescriptionText;
        if (description == null) return null;

        var original = description.gameObject;
        // Cloning the Description under the same parent gives the line its font, size and box.
        var go = UnityEngine.Object.Instantiate(original, original.transform.parent);
        go.name = ObjectName;

        var localizedText = go.GetComponent<LocalizedText>();
        // Removed at once rather than at frame end, so localisation cannot overwrite the text set
        // on the clone.
        if (localizedText != null) UnityEngine.Object.DestroyImmediate(localizedText);

        var tmp = go.GetComponent<TextMeshProUGUI>();
        if (tmp == null)
        {
            UnityEngine.Object.Destroy(go);
            return null;
        }

        // TextMeshPro margins run left, top, right, bottom, so only the top gets the 12-unit gap.
        tmp.margin = new Vector4(0, TopMargin, 0, 0); // Top margin pushes the rendered text below the fixed box
        return tmp;
    }

    /// <summary>Lines the clone up: last child with a capped width inside a layout group, otherwise in world space below the Description and the water timer elements.</summary>
    private static void Position(MountFeedableContainer container, TextMeshProUGUI tmp)
    {
        var rt = tmp.rectTransform;
        var parent = rt.parent;
        if (tmp.alignment != TextAlignmentOptions.TopLeft)
            tmp.alignment = TextAlignmentOptions.TopLeft;

        if (parent != null && parent.GetComponent<LayoutGroup>() != null)
        {
            // Inside a layout group. Stable order, width capped to the text's natural width.
            if (rt.GetSiblingIndex() != parent.childCount - 1) rt.SetAsLastSibling();
            var parentWidth = parent.TryCast<RectTransform>()?.rect.width ?? 0f;
            // Example: a parent 300 wide and text measuring 180 plus 2 of padding give a width of
            // 182; differences under half a unit are ignored.
            if (parentWidth > 0) parentWidth = Math.Min(parentWidth, GetTextWidth(tmp));
            if (parentWidth > 0 && Math.Abs(rt.sizeDelta.x - parentWidth) > 0.5f) rt.sizeDelta = new Vector2(parentWidth, rt.sizeDelta.y);
            return;
        }

        // No layout above us. Hang off the Description, below the lowest of it and the water timer elements.
        var source = container.DescriptionText?.GetComponent<RectTransform>();
        if (source == null) return;

        // Lowest bottom edge found so far; starting at MaxValue lets the first Min take the
        // Description's bottom.
        var lowestBottom = float.MaxValue;
        GetWorldBounds(source, out var sourceTop, out var bottom, out var centerX);
        lowestBottom = Math.Min(lowestBottom, bottom);

        // Elements that are null or lack a RectTransform are skipped; the fill's parent is checked
        // too.
        foreach (var sibling in new Component[] { container.WaterTimerText, container.WaterTimerFill, container.WaterTimerFill?.transform.parent })
        {
            var srt = sibling?.GetComponent<RectTransform>();
            if (srt == null)
            {
                continue;
            }
            GetWorldBounds(srt, out var _, out var b, out var _);
            lowestBottom = Math.Min(lowestBottom, b);
        }

        // Half the Description's world height. Example: top 500 and bottom 460 give 20; with the
        // lowest bottom at 440, the line's top goes to 420.
        var centerShift = (sourceTop - bottom) * 0.5f;
        // A top-centre pivot makes the world position below set the line's top edge and horizontal
        // centre, matching the Description's centre.
        rt.pivot = new Vector2(0.5f, 1f);

        var height = tmp.preferredHeight;
        if (Math.Abs(rt.sizeDelta.y - height) > 0.5f) rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);

        var worldPos = new Vector3(centerX, lowestBottom - centerShift, rt.position.z);
        // Moves only when off by more than 0.01 units (0.0001 squared), so a settled line is not
        // reassigned on every call.
        if ((rt.position - worldPos).sqrMagnitude > 0.0001f) rt.position = worldPos;
    }

    private static string _measuredText;
    private static float _measuredWidth;

    /// <summary>The text's natural width, cached per string and padded slightly.</summary>
    private static float GetTextWidth(TextMeshProUGUI tmp)
    {
        var text = tmp.text;
        if (text != _measuredText)
        {
            _measuredText = text;
            // Unbounded width and height measure the text on a single unwrapped line. The cache
            // holds one string for all legends, so alternating texts are remeasured each time.
            _measuredWidth = tmp.GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x + 2f;
        }
        return _measuredWidth;
    }

    /// <summary>World-space corners: top and bottom edges and the x center.</summary>
    private static void GetWorldBounds(RectTransform rt, out float top, out float bottom, out float centerX)
    {
        var corners = new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Vector3>(4);
        rt.GetWorldCorners(corners); // 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right
        bottom = corners[0].y;
        top = corners[1].y;
        centerX = (corners[0].x + corners[2].x) * 0.5f;
    }

    private static readonly HashSet<string> _layoutLogged = new();

    /// <summary>One-time diagnostic: the element hierarchy and its layout data, read straight off the live objects.</summary>
    public static void LogLayoutOnce(Component container, LocalizedText description)
    {
        // Keyed by type name: one dump per container type for the life of the process, whatever
        // instance comes later.
        if (!_layoutLogged.Add(container.GetIl2CppType().Name)) return;

        var log = HorseAppraiserPlugin.Log;
        log.LogInfo($"[Layout] ===== {container.GetIl2CppType().Name} =====");

        if (description != null)
        {
            var chain = new List<string>();
            for (var t = description.transform; t != null; t = t.parent)
            {
                chain.Add(t.name);
                // Stops at the container; if the Description is not under it, the chain runs to
                // the scene root.
                if (t == container.transform) break;
            }
            log.LogInfo($"[Layout] Description parent chain: {string.Join(" <- ", chain)}");
        }

        LogTransform(container.transform, 0);
    }

    private static void LogTransform(Transform t, int depth)
    {
        // Depths 0 through 7 are printed, eight levels in all.
        if (depth > 7) return; // Caps the dump depth

        var components = new List<string>();
        foreach (var c in t.GetComponents<Component>())
            if (c != null) components.Add(c.GetIl2CppType().Name);

        var rt = t.TryCast<RectTransform>();
        var rect = string.Empty;
        if (rt != null)
        {
            rect = $" pos=({rt.anchoredPosition.x:0.#}, {rt.anchoredPosition.y:0.#}) size=({rt.sizeDelta.x:0.#}, {rt.sizeDelta.y:0.#}) " +
                   $"anchors=({rt.anchorMin.x:0.##},{rt.anchorMin.y:0.##})-({rt.anchorMax.x:0.##},{rt.anchorMax.y:0.##}) pivot=({rt.pivot.x:0.##},{rt.pivot.y:0.##})";
        }

        HorseAppraiserPlugin.Log.LogInfo($"[Layout] {new string(' ', depth * 2)}{t.name} active={t.gameObject.activeSelf}{rect} [{string.Join(", ", components)}]");

        for (var i = 0; i < t.childCount; i++)
        {
            LogTransform(t.GetChild(i), depth + 1);
        }
    }
}
