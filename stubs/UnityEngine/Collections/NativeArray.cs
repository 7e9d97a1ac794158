// Stand-in for Unity.Collections (NativeArray<T>): a plain managed array wrapper so RogueGolf runs without the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] items;
        /// <summary>
        /// The allocator and options are ignored: the memory is always zeroed, even with
        /// UninitializedMemory.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { items = null; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
