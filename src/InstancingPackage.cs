/*
 * Describes one instanced draw batch: its materials, animation texture index, instance count,
 * size, sub-mesh count (1 by default) and an optional property block.
 */
using UnityEngine;
using UnityEngine.Rendering;
namespace Reptile
{
    public class InstancingPackage
    {
        public Material[] material;
        public int animationTextureIndex = 0;
        public int instancingCount       = 0;
        public int size                  = 0;
        public int subMeshCount = 1;
        public MaterialPropertyBlock propertyBlock = null;
    }
}
