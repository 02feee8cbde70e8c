// Plays the host's part: loads the plug-in as BepInEx does, then shows each horse read from
// standard input in the game's horse window and prints what the window shows.
//   NAME SPEED ACCELERATION ROTATION [SPAWN] [upgrade]
// each stat as value:min:max or value:min:max:bonus.
using System.Globalization;
using HorseAppraiser;
using ProjectM;
using ProjectM.UI;
using UnityEngine;

// Load runs before the client is built and Unload after input ends; the using declaration disposes
// the client, and with it its world, when the program exits.
var plugin = new HorseAppraiserPlugin();
plugin.Load();
using var game = new GameClient();

string line;
// The loop reads until end of input and skips blank lines. Only a FormatException is caught: it
// prints the offending line and the loop goes on. Any other exception ends the program.
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    try
    {
        Show(line);
    }
    catch (FormatException ex)
    {
        Console.WriteLine($"Can't read '{line}': {ex.Message}");
    }
}
plugin.Unload();

void Show(string line)
{
    var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    const string Usage = "expected NAME SPEED ACCELERATION ROTATION [SPAWN] [upgrade]";
    if (parts.Length < 4) throw new FormatException(Usage);
    var stats = new MountStatEntry.Data[3];
    var bonuses = new string[3];
    for (int i = 0; i < 3; i++)
    {
        // A count of 4 keeps every colon after the third inside the bonus field. For example,
        // '12:8:15:+1.5' gives value 12, min 8, max 15 and bonus '+1.5', while '12:8' throws.
        var fields = parts[i + 1].Split(':', 4);
        if (fields.Length < 3) throw new FormatException($"'{parts[i + 1]}' is not value:min:max[:bonus]");
        stats[i] = GameClient.Stat(Number(fields[0]), Number(fields[1]), Number(fields[2]));
        bonuses[i] = fields.Length == 4 ? fields[3] : null;
    }
    // The first 'upgrade' after the three stats sets the flag wherever it stands. At most one
    // other word may follow, read as the spawn percentage, which defaults to 0.95. So '0.8
    // upgrade' and 'upgrade 0.8' both give 0.8 with upgrade on, while two leftover words throw.
    var rest = parts.Skip(4).ToList();
    bool upgrade = rest.Remove("upgrade");
    if (rest.Count > 1) throw new FormatException(Usage);
    float spawn = rest.Count == 1 ? Number(rest[0]) : 0.95f;

    game.ShowHorse(parts[0], stats[0], stats[1], stats[2], spawn, bonuses, upgrade);

    Console.WriteLine($"Header: {game.Window.HeaderText.Text.text}");
    foreach (var entry in new[] { game.Container.MaxSpeedEntry, game.Container.AccelerationEntry, game.Container.RotationSpeedEntry })
    {
        var bonus = entry.AdditionalValueText;
        var place = (RectTransform)bonus.transform;
        // The bonus counts as below the pair only when its top anchor is 0 and its pivot is at its
        // top edge; every other placement reads as beside.
        string bonusText = !bonus.gameObject.activeSelf ? "none"
            : $"'{bonus.Text.text}' {(place.anchorMax.y == 0f && place.pivot.y == 1f ? "below the pair" : "beside the pair")}";
        Console.WriteLine($"  {entry.name}: value '{entry.ValueText.Text.text}' max '{entry.MaxValueText.Text.text}' " +
            $"bonus {bonusText} width {((RectTransform)entry.transform).sizeDelta.x}");
    }
    // The legend is found by its object name among the Description label's siblings, so it shows
    // as hidden unless it sits under that same parent.
    var info = game.Container.DescriptionText.transform.parent;
    var legend = Enumerable.Range(0, info.childCount).Select(info.GetChild)
        .FirstOrDefault(t => t.name == "HorseAppraiser_Legend")?.GetComponent<TMPro.TextMeshProUGUI>();
    Console.WriteLine(legend == null || !legend.gameObject.activeSelf ? "  Legend: hidden"
        : $"  Legend at ({legend.transform.position.x}, {legend.transform.position.y}): {legend.text.Replace("\n", " | ")}");
}

// With the invariant culture and NumberStyles.Float, '0.95' parses on any machine, while '0,95'
// throws a FormatException that the read loop reports.
static float Number(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
