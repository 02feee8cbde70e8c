// Stand-in for the game's own types that the plug-in reads and patches (ProjectM, ProjectM.UI,
// ProjectM.Shared). The methods that Harmony patches are never inlined, as the game's native
// methods never are.
using System.Globalization;
using System.Runtime.CompilerServices;
using ProjectM.UI;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectM.UI
{
    /// <summary>A label whose text the game sets through localisation or ForceSet.</summary>
    public class LocalizedText : MonoBehaviour
    {
        public TextMeshProUGUI Text => GetComponent<TextMeshProUGUI>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForceSet(string text) => Text.text = text;
    }

    public class MountStatEntry : MonoBehaviour
    {
        public LocalizedText ValueText;
        public LocalizedText MaxValueText;
        /// <summary>The secondary value line, active only while the game has a bonus to show.</summary>
        public LocalizedText AdditionalValueText;

        public struct Data
        {
            public float Value;
            /// <summary>The stat's minimum (x) and absolute maximum (y).</summary>
            public float2 ValueRange;
        }
    }

    /// <summary>The horse window.</summary>
    public class MountSubMenu : MonoBehaviour
    {
        public LocalizedText HeaderText;
    }

    /// <summary>The client system that knows which horse the window shows.</summary>
    public class MountSubMenuMapper
    {
        public Entity _Target;
    }
}

namespace ProjectM.Shared
{
    public struct Mountable
    {
        /// <summary>The horse's mount data; index 9 of its floats is the spawn percentage.</summary>
        public BlobAssetReference<float> Blob;
    }
}

namespace ProjectM
{
    /// <summary>The horse window's body: the three stats, the Description and the water timer.</summary>
    public class MountFeedableContainer : MonoBehaviour
    {
        public MountStatEntry MaxSpeedEntry;
        public MountStatEntry AccelerationEntry;
        public MountStatEntry RotationSpeedEntry;
        public LocalizedText DescriptionText;
        public LocalizedText WaterTimerText;
        public Image WaterTimerFill;

        /// <summary>The game's stat refresh: each value, then "/" and its maximum, in the player's number format.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateStats(MountStatEntry.Data maxSpeed, MountStatEntry.Data acceleration, MountStatEntry.Data rotationSpeed, bool showUpgradeProgress)
        {
            Show(MaxSpeedEntry, maxSpeed);
            Show(AccelerationEntry, acceleration);
            Show(RotationSpeedEntry, rotationSpeed);
        }

        private static void Show(MountStatEntry entry, MountStatEntry.Data data)
        {
            entry.ValueText.ForceSet(data.Value.ToString("0.0", CultureInfo.CurrentCulture));
            entry.MaxValueText.ForceSet("/" + data.ValueRange.y.ToString("0.0", CultureInfo.CurrentCulture));
        }
    }
}
