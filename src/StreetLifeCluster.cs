using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A group of pedestrians or birds. The stage chunk it lies in updates it every frame; it runs
	/// while the camera is within activationRange and nobody is wanted, and comes back reset
	/// after being off. Items that walk a path are movers of this handler.
	/// </summary>
	public class StreetLifeCluster : TransformMoveAlongHandler
	{
		public void Awake()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
		}

		private void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			sceneObjectsRegister.RegisterStreetLifeCluster(this);
			InitMoveHandler();
		}

		public override void OnDestroy()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
			base.OnDestroy();
			streetLifeHot = null;
			behaviour = null;
		}

		/// <summary>
		/// Collects the street life below the cluster, birds or pedestrians, and puts each one
		/// that carries a MoveAlongPoints on its path.
		/// </summary>
		public override void InitMoveHandler()
		{
			StreetLife[] streetLife = GetComponentsInChildren<StreetLife>(true);
			int count = streetLife.Length;
			behaviour = (count > 0 && streetLife[0] is Bird) ? new BirdBehaviour(count) : new StreetLifeBehaviour();
			streetLifeHot = new StreetLifeHot[count];
			moversHot = new List<MoveAlongPoints_Hot>(count);
			moversCold = new List<MoveAlongPoints>(count);
			for (int i = 0; i < count; i++)
			{
				StreetLife life = streetLife[i];
				life.cluster = this;
				life.clusterIndex = i;
				Transform lifeTransform = life.transform;
				StreetLifeHot hot = default(StreetLifeHot);
				hot.transform = lifeTransform;
				hot.startPos = lifeTransform.position;
				hot.startRot = lifeTransform.rotation;
				hot.trigger = life.GetComponent<Collider>();
				hot.anim = life.GetComponentInChildren<Animator>(true);
				hot.activationGameObject = life.gameObject;
				hot.attachedJunk = life.attachedJunk;
				hot.idleAnimation = Animator.StringToHash(life.idleAnimation);
				hot.walkAnimation = Animator.StringToHash(life.walkAnimation);
				hot.moveAwayAnimation = Animator.StringToHash(life.moveAwayAnimation);
				hot.moveAwaySpeed = life.moveAwaySpeed;
				hot.moveAwayDuration = life.moveAwayDuration;
				hot.verticalDir = Vector3.down;
				hot.isGrounded = true;
				hot.moveAlongPoints = life.GetComponent<MoveAlongPoints>();
				if (hot.moveAlongPoints != null)
				{
					MoveAlongPoints mover = hot.moveAlongPoints;
					MoveAlongPoints_Hot moverHot = SetPath(default(MoveAlongPoints_Hot), mover.path, null);
					moverHot = mover.InitHotData(this, moverHot);
					// Each item walks its own path, so none has a mover in front (index 0).
					moverHot = StartFromPoint(moverHot, mover.delay, mover.delayMultiplier, 0,
						mover.startOnRandomPoint ? Random.Range(0, moverHot.pathPositions.Length - 1) : 0);
					moversHot.Add(moverHot);
					moversCold.Add(mover);
				}
				streetLifeHot[i] = life.InitCustomValues(hot);
			}
			isActive = gameObject.activeSelf;
		}

		/// <summary>
		/// Runs the cluster for this frame, switching it on or off first when the camera's range or
		/// the wanted level says so.
		/// </summary>
		public void UpdateStreetLifeCluster(Vector3 currentCameraPosition, int wantedStars)
		{
			bool shouldBeActive = IsAllowed(wantedStars) && IsInRange(currentCameraPosition);
			if (shouldBeActive != isActive)
			{
				SetClusterActive(shouldBeActive);
			}
			if (!isActive)
			{
				return;
			}
			behaviour.UpdateStreetLife(this, streetLifeHot, 0, streetLifeHot.Length);
			UpdateMovingObjects(Core.dt, currentCameraPosition, SequenceHandler.instance.isBusy);
		}

		/// <summary>Switching on puts every item back in its place first.</summary>
		public void SetClusterActive(bool set)
		{
			if (set == isActive)
			{
				return;
			}
			isActive = set;
			gameObject.SetActive(set);
			if (set)
			{
				ResetAll(false);
			}
		}

		/// <summary>
		/// Street life stays away while the player is wanted or a combat encounter runs.
		/// </summary>
		public static void SetClusterActiveIfAllowed(StreetLifeCluster cluster, int wantedStars, bool inCombatEncounter)
		{
			cluster.blockedByCombat = inCombatEncounter;
			cluster.SetClusterActive(cluster.IsAllowed(wantedStars));
		}

		/// <summary>
		/// Puts pushed items back at once, seen or not, when the position (e.g. where the player
		/// appears) is within the cluster's range.
		/// </summary>
		public static void ForceStreetlifeResetWhenInRange(StreetLifeCluster cluster, Vector3 position)
		{
			if (cluster.isActive && cluster.IsInRange(position))
			{
				cluster.ResetAll(true);
			}
		}

		public void ResetStreetlifeIfActive()
		{
			if (isActive)
			{
				ResetAll(true);
			}
		}

		/// <summary>
		/// Called by StreetLife when something enters its trigger: the item is pushed away.
		/// </summary>
		public void Jostle(StreetLife life, Transform otherTransform)
		{
			if (isActive)
			{
				behaviour.Move(this, life, ref streetLifeHot[life.clusterIndex], otherTransform);
			}
		}

		public int StreetLifeClusterCount
		{
			get
			{
				return streetLifeHot.Length;
			}
		}

		public StreetLifeHot GetStreetLifeHot(int index)
		{
			return streetLifeHot[index];
		}

		/// <summary>A mover switched off stays where it is and leaves its transform to the caller.</summary>
		public void SetMoverOff(MoveAlongPoints mover, bool off)
		{
			int index = moversCold.IndexOf(mover);
			MoveAlongPoints_Hot moverHot = moversHot[index];
			moverHot.turnedOff = off;
			moversHot[index] = moverHot;
		}

		public Vector3 GetMoverLastPos(MoveAlongPoints mover)
		{
			return moversHot[moversCold.IndexOf(mover)].lastPos;
		}

		/// <summary>
		/// Puts the mover back at the start of the segment it was on and sets it going from there.
		/// </summary>
		public void RestartMoverPath(MoveAlongPoints mover)
		{
			int index = moversCold.IndexOf(mover);
			MoveAlongPoints_Hot moverHot = moversHot[index];
			int point = Mathf.Clamp(moverHot.lastPoint, 0, moverHot.pathPositions.Length - 2);
			moverHot = StartFromPoint(moverHot, 0f, 0f, 0, point);
			moverHot.activelyMoving = true;
			moverHot.stopTimer = 0f;
			moversHot[index] = moverHot;
		}

		/// <summary>Resets the pushed items only, or every item (when switching on).</summary>
		private void ResetAll(bool onlyPushed)
		{
			for (int i = 0; i < streetLifeHot.Length; i++)
			{
				if (!onlyPushed || streetLifeHot[i].wasShook)
				{
					behaviour.ResetBack(this, ref streetLifeHot[i], true);
				}
			}
		}

		private bool IsAllowed(int wantedStars)
		{
			return wantedStars <= 0 && !blockedByCombat;
		}

		private bool IsInRange(Vector3 position)
		{
			return (position - transform.position).sqrMagnitude < activationRange * activationRange;
		}

		public float activationRange = 100f;

		private StreetLifeHot[] streetLifeHot;

		private StreetLifeBehaviour behaviour;

		private bool isActive;

		private bool blockedByCombat;
	}
}
