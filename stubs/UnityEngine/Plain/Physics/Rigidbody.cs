// Stand-in for the Unity engine: Rigidbody, ForceMode, RigidbodyConstraints and RigidbodyInterpolation; plain: what is set is kept, nothing is simulated (forces move nothing).
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126,
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 centerOfMass { get; set; }
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        /// <summary>The body is where its transform is.</summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// The stub sets the position at once. In Unity, MovePosition moves the body during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            this.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            rotation = rot;
        }

        /// <summary>No simulation runs, so a force changes nothing.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
        }
    }
}
