using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Per-frame state of one street-life item (a pedestrian or bird). The cluster keeps these in
	/// an array that StreetLifeBehaviour changes by reference.
	/// </summary>
	public struct StreetLifeHot
	{
		public Transform transform;
		public Vector3 startPos;
		public Quaternion startRot;
		public Collider trigger;
		public Animator anim;
		public GameObject activationGameObject;

		/// <summary>The path mover the item walks with, or null for one standing still.</summary>
		public MoveAlongPoints moveAlongPoints;

		/// <summary>Junk set back in place together with the item, or null.</summary>
		public Junk attachedJunk;

		// Animation state hashes.
		public int currentAnim;
		public int idleAnimation;
		public int walkAnimation;
		public int moveAwayAnimation;

		// Being pushed away: flat motion for moveAwayDuration seconds, then falling until grounded.
		public bool isShook;
		public bool wasShook;
		public bool isGrounded;
		public bool collided;
		public Vector3 moveDir;
		public float curSpeed;
		public float moveAwaySpeed;
		public float moveAwayDuration;
		public float moveTimer;
		public Vector3 verticalDir;
		public float verticalSpeed;
		public float verticalAcc;
		public float maxVerticalSpeed;
	}
}
