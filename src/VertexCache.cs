/*
 * Holds a mesh with its per-vertex weights and bone indices, its materials, bind poses, bone
 * transforms and shadow and layer settings, plus material blocks keyed by integer. The bone
 * texture index starts at -1 and the arrays start null until filled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
namespace Reptile
{
    public class VertexCache
    {
        public int nameCode;
        public Mesh mesh;
        public Dictionary<int, MaterialBlock> instanceBlockList;

        public int boneTextureIndex = -1;
        public Vector4[] weight = null;

        public Vector4[] boneIndex = null;

        public Material[] materials = null;
        public Matrix4x4[] bindPose = null;
        public Transform[] bonePose = null;

        public Vector4[] boneOffset = null;

        public ShadowCastingMode shadowcastingMode;
        public bool receiveShadow;
        public int layer;
    }
}
