// Stand-in for the Unity engine: Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer, TrailRenderer) and MeshFilter; plain: settings are kept, nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] slots = new Material[0];
        // Runtime only: a clone shares the materials and makes its own copies on its first read of material.
        [System.NonSerialized]
        private bool slotsOwned;

        public bool enabled { get; set; } = true;

        /// <summary>Nothing is drawn, so no camera ever sees a renderer.</summary>
        public bool isVisible => false;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        /// <summary>No geometry is kept: the bounds are an empty box at the object's position.</summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => slots.Length > 0 ? slots[0] : null;
            set
            {
                if (slots.Length == 0)
                {
                    slots = new Material[1];
                }
                slots[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])slots.Clone();
            set => slots = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>The first read gives this renderer its own copies of its shared materials, as the engine does.</summary>
        public Material material
        {
            get
            {
                OwnMaterials();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                slotsOwned = true;
            }
        }

        private void OwnMaterials()
        {
            if (slotsOwned)
            {
                return;
            }
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null)
                {
                    slots[i] = new Material(slots[i]);
                }
            }
            slotsOwned = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }

        /// <summary>Sets as many positions as positionCount holds, as the engine does.</summary>
        public void SetPositions(Vector3[] newPositions)
        {
            System.Array.Copy(newPositions, positions, System.Math.Min(newPositions.Length, positions.Length));
        }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>No trail is recorded, so there is nothing to clear.</summary>
        public void Clear()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
