// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider; plain: shapes are kept and their bounds computed, nothing collides.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space box around the shape; an empty box at the object's position for shapes with no size.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        /// <summary>No physics world exists, so the ray hits nothing.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        /// <summary>World bounds of a local box, through the transform's position, rotation and scale.</summary>
        protected Bounds LocalBoxToWorld(Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z));
                min = new Vector3(System.Math.Min(min.x, corner.x), System.Math.Min(min.y, corner.y), System.Math.Min(min.z, corner.z));
                max = new Vector3(System.Math.Max(max.x, corner.x), System.Math.Max(max.y, corner.y), System.Math.Max(max.z, corner.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        public override Bounds bounds => LocalBoxToWorld(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds => LocalBoxToWorld(center, new Vector3(radius * 2f, radius * 2f, radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule runs along: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                float diameter = radius * 2f;
                float length = System.Math.Max(height, diameter);
                Vector3 size = new Vector3(direction == 0 ? length : diameter, direction == 1 ? length : diameter, direction == 2 ? length : diameter);
                return LocalBoxToWorld(center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }
}
