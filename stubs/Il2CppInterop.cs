// Stand-in for Il2CppInterop, the layer through which BepInEx wraps the game's native IL2CPP
// objects. There is no native side here: a pointer is a unique number per object.
namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>Base of every wrapped native object.</summary>
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        /// <summary>Stands in for the native address: unique per object, copies included.</summary>
        public IntPtr Pointer { get; internal set; } = NextPointer();

        /// <summary>True once the native object is destroyed.</summary>
        public bool WasCollected { get; internal set; }

        internal static IntPtr NextPointer() => (IntPtr)Interlocked.Increment(ref _lastPointer);

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;

        public Type GetIl2CppType() => GetType();
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A native array of structs.</summary>
    public class Il2CppStructArray<T> where T : struct
    {
        private readonly T[] _items;

        public Il2CppStructArray(long size) => _items = new T[size];

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }
}
