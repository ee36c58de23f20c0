/*
 * Holds the renderers, mesh filters, vertex caches and material blocks of one level of detail,
 * with every array null until assigned.
 */
using UnityEngine;

namespace Reptile
{
    public class LodInfo
    {
        public int lodLevel = 0;
        public SkinnedMeshRenderer[] skinnedMeshRenderer = null;
        public MeshRenderer[] meshRenderer = null;
        public MeshFilter[] meshFilter = null;

        public VertexCache[] vertexCacheList = null;
        public MaterialBlock[] materialBlockList = null;
    }
}
