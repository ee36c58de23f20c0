using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A mover's settings (the cold data). The handler that owns the mover copies them into a
	/// MoveAlongPoints_Hot with InitHotData and runs the mover from that copy.
	/// </summary>
	public class MoveAlongPoints : MonoBehaviour
	{
		/// <summary>
		/// Copies the settings, transform and body into the hot data and remembers the handler,
		/// so stop signals reach it. The mover starts out moving at full speed.
		/// </summary>
		public MoveAlongPoints_Hot InitHotData(BaseMoveHandler handler, MoveAlongPoints_Hot moverHot)
		{
			moveHandler = handler;
			moverHot.tf = transform;
			moverHot.gameObject = gameObject;
			moverHot.body = GetComponent<Rigidbody>();
			moverHot.hasBody = moverHot.body != null;
			moverHot.speed = speed;
			moverHot.acc = acc;
			moverHot.decc = decc;
			moverHot.turnSpeed = turnSpeed;
			moverHot.waitAtStart = waitAtStart;
			moverHot.waitAtEnd = waitAtEnd;
			moverHot.doNotRotate = doNotRotate;
			moverHot.popBack = popBack;
			moverHot.checkNotToHitOthersOnThePath = checkNotToHitOthersOnThePath;
			moverHot.collisionExtents = collisionExtents;
			moverHot.activelyMoving = true;
			moverHot.timeSpeed = 1f;
			moverHot.moverLOD = MoverLOD.Far;
			return moverHot;
		}

		private void OnTriggerStay(Collider other)
		{
			TriggerDetectLayer(other.gameObject.layer);
		}

		/// <summary>
		/// Something on the given layer touches the mover; the handler decides from the stop flags
		/// whether it halts. Ignored before a handler has taken the mover on.
		/// </summary>
		public void TriggerDetectLayer(int layer)
		{
			if (moveHandler != null)
			{
				moveHandler.TriggerDetectLayer(layer, this);
			}
		}

		/// <summary>The path whose children are the points, for handlers that run a single mover.</summary>
		public Transform path;

		public float speed = 5f;

		/// <summary>How fast the mover gets back up to speed, as a fraction of full speed per second.</summary>
		public float acc = 1f;

		/// <summary>How fast the mover stops, as a fraction of full speed per second.</summary>
		public float decc = 2f;

		public float turnSpeed = 5f;

		public float waitAtStart;

		public float waitAtEnd;

		/// <summary>Seconds the start is held back, times delayMultiplier.</summary>
		public float delay;

		public float delayMultiplier = 1f;

		public bool startOnRandomPoint;

		public bool doNotRotate;

		/// <summary>At the path's end, jump back to the first point instead of travelling back to it.</summary>
		public bool popBack;

		public bool checkNotToHitOthersOnThePath;

		public float collisionExtents = 1f;

		public bool stopForPlayer = true;

		public bool stopForStreetLife = true;

		public bool stopForEnemies = true;

		private BaseMoveHandler moveHandler;
	}
}
