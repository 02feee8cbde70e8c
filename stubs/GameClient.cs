// Stand-in for the game's client, the host's part that the example and the tests share: it
// creates the client world, builds the horse window and shows a horse in it, as the game does
// when a player inspects one.
using System.Runtime.InteropServices;
using ProjectM.Shared;
using ProjectM.UI;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectM
{
    public sealed class GameClient : IDisposable
    {
        public GameClient()
        {
            World.GetOrCreateSystemManaged<MountSubMenuMapper>();

            Window = new GameObject("MountSubMenu").AddComponent<MountSubMenu>();
            Window.HeaderText = Label("HeaderText", Window.transform, new(0f, 300f), new(400f, 40f));
            Container = Add<MountFeedableContainer>("MountFeedableContainer", Window.transform, default, new(600f, 500f));

            // The stat row places its columns but leaves their width alone.
            var row = Add<HorizontalLayoutGroup>("StatRow", Container.transform, new(0f, 200f), new(600f, 60f));
            row.padding.left = row.padding.right = 10;
            row.spacing = 20f;
            Container.MaxSpeedEntry = Entry("MaxSpeed", row.transform);
            Container.AccelerationEntry = Entry("Acceleration", row.transform);
            Container.RotationSpeedEntry = Entry("RotationSpeed", row.transform);

            var info = new GameObject("Info").transform;
            info.SetParent(Container.transform);
            Container.DescriptionText = Label("DescriptionText", info, new(0f, 100f), new(500f, 40f));
            Container.WaterTimerText = Label("WaterTimerText", info, new(0f, 60f), new(200f, 20f));
            var bar = Add<Image>("WaterTimerBar", info, new(0f, 40f), new(300f, 10f));
            Container.WaterTimerFill = Add<Image>("WaterTimerFill", bar.transform, new(0f, 40f), new(300f, 10f));
        }

        public World World { get; } = new("Client_World");
        public MountSubMenu Window { get; }
        public MountFeedableContainer Container { get; }

        /// <summary>
        /// Targets a new horse entity whose Mountable blob holds the spawn percentage at index 9,
        /// names the window after it and refreshes the stats. A stat's bonus line shows only when
        /// its text is given.
        /// </summary>
        public unsafe void ShowHorse(string name, MountStatEntry.Data maxSpeed, MountStatEntry.Data acceleration,
            MountStatEntry.Data rotationSpeed, float spawnPercentage, string[] bonusTexts, bool showUpgradeProgress)
        {
            var blob = (float*)NativeMemory.AllocZeroed(11, sizeof(float));
            blob[9] = spawnPercentage;
            var horse = World.EntityManager.CreateEntity();
            World.EntityManager.AddComponentData(horse, new Mountable { Blob = { m_data = { m_Ptr = (byte*)blob } } });
            World.GetExistingSystemManaged<MountSubMenuMapper>()._Target = horse;

            Window.HeaderText.ForceSet(name);
            var entries = new[] { Container.MaxSpeedEntry, Container.AccelerationEntry, Container.RotationSpeedEntry };
            for (int i = 0; i < entries.Length; i++)
            {
                string bonus = bonusTexts?[i];
                entries[i].AdditionalValueText.gameObject.SetActive(bonus != null);
                if (bonus != null) entries[i].AdditionalValueText.ForceSet(bonus);
            }
            Container.UpdateStats(maxSpeed, acceleration, rotationSpeed, showUpgradeProgress);
        }

        public static MountStatEntry.Data Stat(float value, float min, float max) =>
            new() { Value = value, ValueRange = new float2(min, max) };

        public void Dispose() => World.Dispose();

        private static MountStatEntry Entry(string name, Transform row)
        {
            var entry = Add<MountStatEntry>(name, row, default, new(120f, 60f));
            entry.ValueText = Label("ValueText", entry.transform, default, new(60f, 30f));
            entry.MaxValueText = Label("MaxValueText", entry.transform, default, new(60f, 30f));
            // The game's own place for the bonus: beside the pair, at its right edge.
            entry.AdditionalValueText = Label("AdditionalValueText", entry.transform, default, new(60f, 30f));
            var bonus = entry.AdditionalValueText.transform.TryCast<RectTransform>();
            bonus.anchorMin = bonus.anchorMax = new(1f, 0.5f);
            bonus.pivot = new(0f, 0.5f);
            bonus.anchoredPosition = new(4f, 0f);
            entry.AdditionalValueText.gameObject.SetActive(false);
            return entry;
        }

        private static LocalizedText Label(string name, Transform parent, Vector2 position, Vector2 size)
        {
            var label = Add<LocalizedText>(name, parent, position, size);
            label.gameObject.AddComponent<TextMeshProUGUI>();
            return label;
        }

        private static T Add<T>(string name, Transform parent, Vector2 position, Vector2 size) where T : Component, new()
        {
            var go = new GameObject(name);
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent);
            rect.position = new(position.x, position.y, 0f);
            rect.sizeDelta = size;
            return go.AddComponent<T>();
        }
    }
}
