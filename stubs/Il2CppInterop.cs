/*
 * Plain stand-in for Il2CppInterop, the bridge between BepInEx plug-ins and the game's IL2CPP
 * runtime. Objects get a unique fake native pointer, arrays are managed arrays, and type injection
 * only records which plug-in types were registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long lastPointer;

        public IntPtr Pointer { get; internal set; }

        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        internal static IntPtr NewPointer() => new IntPtr(Interlocked.Increment(ref lastPointer));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> : IEnumerable<T> where T : Il2CppObjectBase?
    {
        private readonly T[] items;

        public Il2CppReferenceArray(T[] items) => this.items = (T[])items.Clone();

        public int Length => items.Length;

        public T this[int index] { get => items[index]; set => items[index] = value; }

        public static implicit operator Il2CppReferenceArray<T>(T[] items) => new(items);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => registered.Add(typeof(T));

        internal static bool IsRegistered(Type type) => registered.Contains(type);
    }
}
