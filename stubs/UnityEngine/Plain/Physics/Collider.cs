// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: shapes in the physics world (PhysicsWorld), which queries and trigger contacts answer against.
namespace UnityEngine
{
    public class Collider : Component
    {
        public Collider()
        {
            PhysicsWorld.Add(this);
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space box around the shape.</summary>
        public Bounds bounds => Shape().Bounds();

        /// <summary>The shape in world space.</summary>
        internal virtual PhysicsShape Shape()
        {
            return new PhysicsShape { core = PhysicsShape.Core.Point, a = transform.position };
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        /// <summary>The ray against this collider alone.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            if (Shape().Sweep(ray.origin, ray.direction.normalized, 0f, maxDistance, out hitInfo))
            {
                hitInfo.collider = this;
                return true;
            }
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override PhysicsShape Shape() => PhysicsShape.Box(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape Shape()
        {
            return new PhysicsShape { core = PhysicsShape.Core.Point, a = transform.TransformPoint(center), radius = radius * MaxAbs(transform.lossyScale) };
        }

        internal static float MaxAbs(Vector3 v) => System.Math.Max(System.Math.Abs(v.x), System.Math.Max(System.Math.Abs(v.y), System.Math.Abs(v.z)));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule runs along: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get; set; } = 1;

        /// <summary>A segment along its axis, grown by its radius (scaled by the larger of the other two axes' scales).</summary>
        internal override PhysicsShape Shape()
        {
            Vector3 scale = transform.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = System.Math.Abs(Vector3.Dot(scale, axis));
            float scaledRadius = radius * SphereCollider.MaxAbs(Vector3.Scale(scale, Vector3.one - axis));
            float halfSegment = System.Math.Max(height * axisScale * 0.5f - scaledRadius, 0f);
            Vector3 worldCenter = transform.TransformPoint(center);
            Vector3 worldAxis = transform.rotation * axis;
            return new PhysicsShape { core = PhysicsShape.Core.Segment, a = worldCenter - worldAxis * halfSegment, b = worldCenter + worldAxis * halfSegment, radius = scaledRadius };
        }
    }

    /// <summary>A mesh collider is taken by the box round its mesh's vertices.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override PhysicsShape Shape()
        {
            Vector3[] vertices = sharedMesh != null ? sharedMesh.vertices : new Vector3[0];
            Vector3 min = vertices.Length > 0 ? vertices[0] : Vector3.zero;
            Vector3 max = min;
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            return PhysicsShape.Box(transform, (min + max) * 0.5f, max - min);
        }
    }
}
