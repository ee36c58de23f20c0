// Stand-in for the Unity engine: TextAsset and Resources; plain: a text asset keeps its bytes, Resources has nothing to unload.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this(Array.Empty<byte>())
        {
        }

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? ""))
        {
        }

        public TextAsset(byte[] bytes)
        {
            data = (byte[])bytes.Clone();
        }

        /// <summary>A copy of the content.</summary>
        public byte[] bytes => (byte[])data.Clone();

        public string text => Encoding.UTF8.GetString(data);

        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>Nothing is held for the engine to free; the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new ResourcesUnloadOperation();
        }

        private sealed class ResourcesUnloadOperation : AsyncOperation
        {
            public ResourcesUnloadOperation()
            {
                Complete();
            }
        }
    }
}
