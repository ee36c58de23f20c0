using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Per-frame state of one mover on its path. Handlers keep these in lists and arrays, copy an
	/// entry out, change it and store it back; a change to a copy that is not stored is lost.
	/// </summary>
	public struct MoveAlongPoints_Hot
	{
		// What the mover is and which path it follows.
		public Transform path;
		public Vector3[] pathPositions;
		public Transform tf;
		public GameObject gameObject;
		public Rigidbody body;
		public bool hasBody;

		// Settings copied from MoveAlongPoints.
		public float speed;
		public float acc;
		public float decc;
		public float turnSpeed;
		public float waitAtStart;
		public float waitAtEnd;
		public bool doNotRotate;
		public bool popBack;
		public bool checkNotToHitOthersOnThePath;
		public float collisionExtents;

		// The segment being travelled: from lastPointPos (path index lastPoint) to nextPointPos.
		public int lastPoint;
		public int posCount;
		public Vector3 lastPointPos;
		public Vector3 nextPointPos;
		public float journeyLength;
		public float fracJourney;
		public float leftOver;
		public Vector3 lastPos;

		// Timers and stopping.
		public float timer;
		public float timeSpeed;
		public float stopTimer;
		public float waitAtStartTimer;
		public float waitAtEndTimer;
		public bool activelyMoving;
		public bool stoppedForPlayer;
		public bool turnedOff;

		/// <summary>Index of the mover ahead in the handler's list, or -1 for none.</summary>
		public int moverInFront;

		public MoverLOD moverLOD;
	}
}
