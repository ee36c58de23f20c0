// Stand-in for Unity.Collections: NativeArray<T> and Allocator; plain: the native array is a managed array.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        /// <summary>Zeroed, as the engine clears new arrays by default.</summary>
        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            items = new T[length];
        }

        public int Length => items?.Length ?? 0;
        public bool IsCreated => items != null;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public T[] ToArray() => (T[])items.Clone();

        public void Dispose()
        {
            items = null;
        }
    }
}
