using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ProjectM.UI;
using TMPro;

namespace HorseAppraiser;

/// <summary>
/// Non-destructive decoration of game text (names, ability descriptions).
/// Stash the game's own text once, rebuild our decorated version from that base, and snap back to pristine when decoration stops.
/// </summary>
internal static class TextDecorator
{
    /// <summary>
    /// Keyed by the native pointer of the LocalizedText, so each label has at most one decoration
    /// whatever wrapper object refers to it.
    /// </summary>
    private static readonly Dictionary<IntPtr, Decoration> _decorations = new();
    /// <summary>
    /// True only while Write runs; Reapply returns early then, so a rewrite that reaches it from
    /// inside our own ForceSet does not decorate again.
    /// </summary>
    private static bool _isApplying;
    private static readonly Regex TagRegex = new(@"<[^>]*>", RegexOptions.Compiled);

    public static bool IsTracked(IntPtr ptr) => _decorations.ContainsKey(ptr);

    private class Decoration
    {
        public string Base;  // pristine game text, stashed once per set
        public string Written; // what we last wrote, to detect a reset in place
        public Func<string, string> Build;
    }

    /// <summary>Game text with any lingering decoration tags stripped.</summary>
    public static string GetPlainText(LocalizedText textComp)
    {
        if (textComp == null) return string.Empty;
        string text = null;
        // The stashed base is preferred over the label, which may be showing our decorated text.
        if (_decorations.TryGetValue(textComp.Pointer, out var deco)) text = deco.Base;
        text ??= GetTmp(textComp)?.text;
        return text == null ? string.Empty : TagRegex.Replace(text, string.Empty);
    }

    /// <summary>Applies a decoration built from the game's own text. Single entry point for every decorator.</summary>
    public static void Decorate(LocalizedText textComp, Func<string, string> build)
    {
        if (textComp == null) return;
        var tmp = GetTmp(textComp);
        if (tmp == null) return;

        var key = textComp.Pointer;
        if (!_decorations.TryGetValue(key, out var deco))
        {
            deco = new Decoration();
            _decorations[key] = deco;
        }
        deco.Build = build;

        // Stash the pristine text. Text that still matches what we wrote is ours - keep the original we stashed.
        var current = tmp.text;
        if (deco.Base == null || current != deco.Written) deco.Base = current;

        // The builder always receives the base, never our own output, so repeated calls do not
        // stack decorations.
        Write(textComp, tmp, deco, build(deco.Base));
    }

    /// <summary>Restores game text and drops tracking. Your call when you know nothing else needs decoration.</summary>
    public static void Restore(LocalizedText textComp)
    {
        if (textComp == null) return;
        var key = textComp.Pointer;
        if (!_decorations.TryGetValue(key, out var deco)) return;
        _decorations.Remove(key);

        var tmp = GetTmp(textComp);
        // Only a label still showing our last write is put back; if the game has rewritten it
        // since, the game's text stays.
        if (tmp != null && tmp.text == deco.Written && deco.Base != null)
        {
            Write(textComp, tmp, null, deco.Base);
        }
    }

    /// <summary>
    /// Re-decorates a set the game has since rewritten. Tracking survives ForceSet, so this restores the same thing with a fresh base.
    /// </summary>
    public static void Reapply(LocalizedText textComp)
    {
        if (_isApplying || textComp == null) return;
        if (!_decorations.TryGetValue(textComp.Pointer, out var deco) || deco.Build == null) return;
        Decorate(textComp, deco.Build);
    }

    private static TextMeshProUGUI GetTmp(LocalizedText textComp)
    {
        var tmp = textComp.Text;
        if (tmp == null) tmp = textComp.GetComponent<TextMeshProUGUI>();
        return tmp;
    }

    private static void Write(LocalizedText textComp, TextMeshProUGUI tmp, Decoration deco, string text)
    {
        // Written is still recorded, so the next Decorate sees the unchanged text as ours and
        // keeps the stashed base.
        if (tmp.text == text)
        {
            if (deco != null) deco.Written = text;
            return;
        }

        _isApplying = true;
        try
        {
            textComp.ForceSet(text);
            if (tmp.text != text) tmp.text = text; // Covers cases where ForceSet did not reach the label
            // Records what the label holds, not what was asked for, so later comparisons against
            // tmp.text match.
            if (deco != null) deco.Written = tmp.text;
        }
        catch (Exception e)
        {
            HorseAppraiserPlugin.Log.LogWarning($"Writing text failed: {e.Message}");
        }
        finally
        {
            _isApplying = false;
        }
    }
}
