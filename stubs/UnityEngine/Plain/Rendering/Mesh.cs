// Stand-in for the Unity engine: Mesh; plain: the vertex data set is kept, nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];

        /// <summary>Reads and writes copies, as the engine does.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])verticesValue.Clone();
            set => verticesValue = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public int vertexCount => verticesValue.Length;
    }
}
