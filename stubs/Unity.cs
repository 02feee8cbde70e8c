// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro, Unity.Entities and
// Unity.Mathematics): plain objects with no renderer and no layout engine. A position is kept as
// it is set, in world space, and text is measured from its visible characters.
using System.Diagnostics;
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    /// <summary>
    /// No equality operator is defined, so a destroyed object never compares equal to null, unlike
    /// Unity. Here only WasCollected shows that it was destroyed.
    /// </summary>
    public class Object : Il2CppObjectBase
    {
        public virtual string name { get; set; }

        /// <summary>Copies the object, its components and its children under the parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original);
            copy.transform.SetParent(parent);
            foreach (var child in original.transform._children.ToArray())
                Instantiate(child.gameObject, copy.transform);
            return copy;
        }

        /// <summary>Unity destroys at the end of the frame; there are no frames here.</summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            obj.WasCollected = true;
            if (obj is Component component)
            {
                component.gameObject._components.Remove(component);
                return;
            }
            var go = (GameObject)obj;
            go.transform.SetParent(null);
            foreach (var child in go.transform._children.ToArray()) DestroyImmediate(child.gameObject);
            foreach (var c in go._components) c.WasCollected = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();

        /// <summary>Every object here is a UI object, so it gets a RectTransform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            AddComponent<RectTransform>();
        }

        internal GameObject(GameObject original)
        {
            name = original.name;
            activeSelf = original.activeSelf;
            foreach (var c in original._components) _components.Add(c.CopyFor(this));
        }

        public Transform transform => (Transform)_components[0];
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => gameObject._components.OfType<T>().ToArray();

        public T GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return null;
        }

        internal virtual Component CopyFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.Pointer = NextPointer();
            return copy;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal List<Transform> _children = new();

        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];
        public int GetSiblingIndex() => parent?._children.IndexOf(this) ?? 0;

        public void SetParent(Transform newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        public void SetAsLastSibling() => SetParent(parent);

        internal override Component CopyFor(GameObject owner)
        {
            var copy = (Transform)base.CopyFor(owner);
            copy.parent = null;
            copy._children = new();
            return copy;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// The rect ignores anchors. Unity adds the parent's size times the anchor spread to
        /// sizeDelta, so stretched anchors give a different size there.
        /// </summary>
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        /// <summary>Bottom left, top left, top right, bottom right, from position, pivot and size.</summary>
        public void GetWorldCorners(Il2CppStructArray<Vector3> corners)
        {
            float left = position.x + rect.x, bottom = position.y + rect.y;
            float right = left + rect.width, top = bottom + rect.height;
            corners[0] = new(left, bottom, position.z);
            corners[1] = new(left, top, position.z);
            corners[2] = new(right, top, position.z);
            corners[3] = new(right, bottom, position.z);
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
    }

    public record struct Vector3(float x, float y, float z)
    {
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public record struct Vector4(float x, float y, float z, float w);

    public record struct Rect(float x, float y, float width, float height);

    public class RectOffset
    {
        public int left, right;
    }

    public static class Mathf
    {
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Time
    {
        /// <summary>
        /// The clock advances on every read. Unity's unscaledTime holds one value for the whole
        /// frame.
        /// </summary>
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>Seconds since start, whatever the game's time scale.</summary>
        public static float unscaledTime => (float)_clock.Elapsed.TotalSeconds;
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new();
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth;
    }

    public class Image : MonoBehaviour { }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Center, TopLeft }

    public class TextMeshProUGUI : MonoBehaviour
    {
        // A fixed size for every character and line stands in for the font.
        private const float CharacterWidth = 10f, LineHeight = 20f;

        public string text;
        public Vector4 margin;
        public TextAlignmentOptions alignment;

        public RectTransform rectTransform => (RectTransform)transform;
        public float preferredHeight => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).y;

        /// <summary>Width of the longest line and height of all lines, margins included; rich-text tags take no room.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            // The width and height arguments are ignored, so text never wraps here. TextMeshPro
            // wraps to the given width.
            var lines = Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty).Split('\n');
            return new(lines.Max(l => l.Length) * CharacterWidth + margin.x + margin.z,
                lines.Length * LineHeight + margin.y + margin.w);
        }
    }
}

namespace Unity.Mathematics
{
    public record struct float2(float x, float y);
}

namespace Unity.Entities
{
    public record struct Entity(int Index, int Version)
    {
        public static Entity Null => default;
    }

    public unsafe struct BlobAssetReferenceData
    {
        public byte* m_Ptr;
    }

    public struct BlobAssetReference<T> where T : unmanaged
    {
        public BlobAssetReferenceData m_data;
    }

    public class EntityManager
    {
        private readonly Dictionary<Entity, Dictionary<Type, object>> _entities = new();

        public Entity CreateEntity()
        {
            var entity = new Entity(_entities.Count + 1, 1);
            _entities[entity] = new();
            return entity;
        }

        public bool Exists(Entity entity) => _entities.ContainsKey(entity);
        public bool HasComponent<T>(Entity entity) => Exists(entity) && _entities[entity].ContainsKey(typeof(T));
        public T GetComponentData<T>(Entity entity) => (T)_entities[entity][typeof(T)];
        public void AddComponentData<T>(Entity entity, T data) => _entities[entity][typeof(T)] = data;
    }

    public class World : IDisposable
    {
        public static readonly List<World> s_AllWorlds = new();
        private readonly List<object> _systems = new();

        public World(string name)
        {
            Name = name;
            s_AllWorlds.Add(this);
        }

        public string Name { get; }
        public EntityManager EntityManager { get; } = new();

        public T GetExistingSystemManaged<T>() where T : class => _systems.OfType<T>().FirstOrDefault();

        public T GetOrCreateSystemManaged<T>() where T : class, new()
        {
            if (GetExistingSystemManaged<T>() is T system) return system;
            _systems.Add(system = new T());
            return system;
        }

        /// <summary>
        /// Dispose only removes the world from s_AllWorlds, so its entities and systems stay
        /// readable. Unity frees them, and any later use throws.
        /// </summary>
        public void Dispose() => s_AllWorlds.Remove(this);
    }
}
