using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Moves the player's capsule by its velocity each fixed step and keeps its ground state. Ground
	/// is found by the GroundDetection probe; without a hit a grounded motor leaves the ground (off
	/// an edge or a ramp's lip) and an airborne one falls. Collision can be switched off while an
	/// ability moves the capsule along a rail or a wall.
	/// </summary>
	public class MovementMotor : MonoBehaviour
	{
		public Vector3 velocity;
		public Vector3 platformVelocity;
		/// <summary>Flat facing direction the player moves along.</summary>
		public Vector3 dir = Vector3.forward;
		public bool isGrounded;
		public bool wasGrounded;
		public Vector3 groundNormal = Vector3.up;
		public Vector3 groundNormalVisual = Vector3.up;
		public Vector3 groundPoint;
		/// <summary>Degrees between the ground normal and up.</summary>
		public float groundAngle;
		public Collider groundCollider;
		public GroundDetection groundDetection;
		public bool collisionEnabled = true;
		/// <summary>True on the step the motor touched down.</summary>
		public bool justLanded;

		private CapsuleCollider capsule;
		private Transform tf;
		/// <summary>The ground collider of the last step and where it was then.</summary>
		private Collider lastGround;
		private Vector3 lastGroundPosition;

		private void Awake()
		{
			InitMotor();
		}

		public void InitMotor()
		{
			if (tf != null)
			{
				return;
			}
			tf = transform;
			capsule = GetComponent<CapsuleCollider>();
			if (capsule == null)
			{
				capsule = gameObject.AddComponent<CapsuleCollider>();
				capsule.radius = 0.35f;
				capsule.height = 1.8f;
				capsule.center = new Vector3(0f, 0.9f, 0f);
			}
			groundDetection = GetComponent<GroundDetection>();
			if (groundDetection == null)
			{
				groundDetection = gameObject.AddComponent<GroundDetection>();
			}
			dir = Vector3.ProjectOnPlane(tf.forward, Vector3.up).normalized;
			if (dir == Vector3.zero)
			{
				dir = Vector3.forward;
			}
		}

		public CapsuleCollider GetCapsule()
		{
			InitMotor();
			return capsule;
		}

		public void HaveCollision(bool set)
		{
			collisionEnabled = set;
			GetCapsule().enabled = set;
		}

		/// <summary>Moves the capsule at once, keeping velocity and ground state.</summary>
		public void SetPositionTeleport(Vector3 position)
		{
			InitMotor();
			tf.position = position;
		}

		public void SetGrounded(Vector3 normal, Collider collider = null)
		{
			isGrounded = true;
			groundNormal = normal.normalized;
			groundNormalVisual = groundNormal;
			groundAngle = Vector3.Angle(groundNormal, Vector3.up);
			groundCollider = collider;
			groundPoint = tf != null ? tf.position : transform.position;
		}

		public void Unground()
		{
			isGrounded = false;
			groundCollider = null;
			groundNormal = Vector3.up;
			groundNormalVisual = Vector3.up;
			groundAngle = 0f;
		}

		/// <summary>
		/// One fixed step: moves by velocity (plus the moving ground's), then probes for ground. A
		/// grounded motor does not sink below its ground and leaves it when the probe finds none or
		/// the ground turns away from its motion; an airborne one lands on a probe hit while not rising.
		/// </summary>
		public void MotorFixedUpdate(float dt)
		{
			InitMotor();
			wasGrounded = isGrounded;
			justLanded = false;
			// Ground that moves (a mover's platform) carries the motor by its motion since the last step.
			platformVelocity = isGrounded && groundCollider != null && groundCollider == lastGround ? (groundCollider.transform.position - lastGroundPosition) / dt : Vector3.zero;
			Vector3 move = (velocity + platformVelocity) * dt;
			if (isGrounded)
			{
				// Along the ground: the part of the step into the ground is dropped.
				float into = Vector3.Dot(move, groundNormal);
				if (into < 0f)
				{
					move -= groundNormal * into;
				}
				float intoVel = Vector3.Dot(velocity, groundNormal);
				if (intoVel < 0f)
				{
					velocity -= groundNormal * intoVel;
				}
			}
			tf.position += move;
			// An airborne motor probes along its whole drop, so a fast fall doesn't pass through the ground.
			float drop = isGrounded ? 0f : Mathf.Max(0f, -move.y);
			// Ground turning away from a grounded motor's motion (an edge, a ramp's lip) is left.
			if (collisionEnabled && (isGrounded || velocity.y <= 0f) && groundDetection.ProbeGround(tf.position, capsule, out RaycastHit hit, drop)
				&& !(isGrounded && Vector3.Dot(velocity, hit.normal) > 0.1f))
			{
				if (!isGrounded)
				{
					justLanded = true;
				}
				SetGrounded(hit.normal, hit.collider);
				tf.position = new Vector3(tf.position.x, hit.point.y, tf.position.z);
			}
			else if (collisionEnabled && isGrounded)
			{
				Unground();
			}
			lastGround = isGrounded ? groundCollider : null;
			lastGroundPosition = lastGround != null ? lastGround.transform.position : Vector3.zero;
		}
	}
}
