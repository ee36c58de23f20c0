/*
 * Makes street-life characters move out of the way when bumped, and puts them back once nothing
 * about them is on screen. Move starts the reaction on one StreetLifeHot entry: it picks a flat
 * escape direction, disables the trigger, pauses any path mover and plays the move-away animation.
 * UpdateStreetLife then advances a slice of the shared array every frame. It moves shaken entries
 * along moveDir for moveAwayDuration, with gravity and ground probing from VerticalSpeed and
 * FlatSpeed. Once an entry is out of view, ResetBack restores its pose, path, trigger, animation
 * and attached junk.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public class StreetLifeBehaviour
	{
		/// <summary>
		/// Covers entries startIndex through startIndex+length-1, editing them in place by ref.
		/// Vertical motion runs for the whole shaken phase. Horizontal motion stops once moveTimer
		/// reaches moveAwayDuration. The entry leaves the shaken state only when it is also
		/// grounded, which re-enables its trigger. wasShook stays set until IsNotInView lets
		/// ResetBack run.
		/// </summary>
		public virtual void UpdateStreetLife(StreetLifeCluster cluster, StreetLifeHot[] streetLifeHotArray, int startIndex, int length)
		{
			float coreDeltaTime = Core.dt;
			for (int i = startIndex; i < startIndex + length; i++)
			{
				if (streetLifeHotArray[i].isShook)
				{
					this.VerticalSpeed(ref streetLifeHotArray[i], coreDeltaTime);
					if (streetLifeHotArray[i].moveTimer < streetLifeHotArray[i].moveAwayDuration)
					{
						this.FlatSpeed(ref streetLifeHotArray[i], coreDeltaTime);
						streetLifeHotArray[i].moveTimer += coreDeltaTime;
					}
					else if (streetLifeHotArray[i].isGrounded)
					{
						streetLifeHotArray[i].isShook = false;
						streetLifeHotArray[i].trigger.enabled = true;
					}
				}
				if (streetLifeHotArray[i].wasShook)
				{
					this.MoveAwayIdleAnim(ref streetLifeHotArray[i]);
					if (this.IsNotInView(cluster, ref streetLifeHotArray[i]))
					{
						this.ResetBack(cluster, ref streetLifeHotArray[i], true);
					}
				}
			}
		}

		/// <summary>
		/// Starts the reaction to a bump. The trigger is disabled here, so further contacts are
		/// ignored until UpdateStreetLife sees the entry settle on the ground.
		/// </summary>
		public virtual void Move(StreetLifeCluster cluster, StreetLife life, ref StreetLifeHot streetLifeHot, Transform otherTransform)
		{
			Vector3 awayDir = Vector3.ProjectOnPlane(streetLifeHot.transform.position - otherTransform.position, Vector3.up).normalized;
			Vector3 towardOther = awayDir * -1f;
			streetLifeHot.curSpeed = streetLifeHot.moveAwaySpeed;
			if (streetLifeHot.moveAlongPoints != null)
			{
				cluster.SetMoverOff(streetLifeHot.moveAlongPoints, true);
			}
			streetLifeHot.isShook = true;
			streetLifeHot.wasShook = true;
			streetLifeHot.moveTimer = 0f;
			streetLifeHot.trigger.enabled = false;
			this.MoveAwayAnim(ref streetLifeHot);
			// If the last FlatSpeed ray hit an obstacle, a random flat direction is used, and no
			// encounter signal, crime or sound is raised.
			if (streetLifeHot.collided)
			{
				streetLifeHot.moveDir = Vector3.ProjectOnPlane(UnityEngine.Random.insideUnitSphere, Vector3.up).normalized;
			}
			else
			{
				// Only contacts from layers 18 and 9 count toward the encounter signal and the
				// wanted report.
				bool countsAsJostle = otherTransform.gameObject.layer == 18 || otherTransform.gameObject.layer == 9;
				if (countsAsJostle && WorldHandler.instance.currentEncounter != null && life.GetType() == typeof(Pedestrian))
				{
					WorldHandler.instance.currentEncounter.JostleStreetlifeSignal();
				}
				// Crime reports are spaced by at least 2 seconds of Time.time. For example, a
				// jostle reported at 10.0 s blocks another report until after 12.0 s. The sound
				// check compares against lastAudioTime in the same way.
				if (life.reportJostleAsCrime && life.lastJostleTime + 2f < Time.time && countsAsJostle)
				{
					WantedManager.instance.CrimePerpetrated(WantedManager.Crime.PEDESTRIAN_JOSTLE, false);
					life.lastJostleTime = Time.time;
				}
				if (life.lastAudioTime + 2f < Time.time)
				{
					life.PlayJostleSound();
				}
				// For layer 9 contacts, the entry steps sideways along whichever of
				// otherTransform's right or left axis points more along awayDir. For example, an
				// entry standing on the other's right side gets a positive sideDot and steps
				// right.
				if (otherTransform.gameObject.layer == 9)
				{
					float sideDot = Vector3.Dot(otherTransform.right, awayDir);
					if (sideDot > 0f)
					{
						streetLifeHot.moveDir = Vector3.ProjectOnPlane(otherTransform.right, Vector3.up).normalized;
					}
					else
					{
						streetLifeHot.moveDir = Vector3.ProjectOnPlane(otherTransform.right * -1f, Vector3.up).normalized;
					}
				}
				else
				{
					streetLifeHot.moveDir = Vector3.ProjectOnPlane(UnityEngine.Random.insideUnitSphere, Vector3.up).normalized;
					// towardOther points back toward otherTransform, so the random direction is flipped
					// whenever it would lead there.
					if (Vector3.Dot(streetLifeHot.moveDir, towardOther) > 0f)
					{
						streetLifeHot.moveDir *= -1f;
					}
				}
			}
			// The model faces opposite to moveDir. Clearing collided means only a new FlatSpeed
			// hit during this move makes the next Move choose a random direction.
			streetLifeHot.transform.rotation = Quaternion.LookRotation(streetLifeHot.moveDir * -1f);
			streetLifeHot.collided = false;
		}

		/// <summary>
		/// The ground is probed only while verticalDir points down. The ray starts 0.5 above the
		/// entry and reaches 0.6, so it finds layer-0 ground up to 0.1 below the feet. On a hit,
		/// the entry is snapped onto the ground, its vertical speed is zeroed and it is marked
		/// grounded. Otherwise ApplyVerticalSpeed integrates the fall.
		/// </summary>
		public void VerticalSpeed(ref StreetLifeHot streetLifeHot, float coreDeltaTime)
		{
			if (streetLifeHot.verticalDir.y < 0f)
			{
				float probeDistance = 0.5f;
				Vector3 origin = streetLifeHot.transform.position + Vector3.up * probeDistance;
				probeDistance += 0.1f;
				int layerMask = 1;
				RaycastHit raycastHit;
				if (Physics.Raycast(origin, Vector3.down, out raycastHit, probeDistance, layerMask))
				{
					streetLifeHot.verticalSpeed = 0f;
					streetLifeHot.isGrounded = true;
					streetLifeHot.transform.position = raycastHit.point;
					return;
				}
				this.ApplyVerticalSpeed(ref streetLifeHot, coreDeltaTime);
				return;
			}
			else
			{
				this.ApplyVerticalSpeed(ref streetLifeHot, coreDeltaTime);
			}
		}

		public void FlatSpeed(ref StreetLifeHot streetLifeHot, float coreDeltaTime)
		{
			// The ray reaches 0.4 plus this frame's travel, so an obstacle is caught before the
			// step crosses it. For example, at speed 5 and dt 0.02 the ray is 0.4 + 0.1 = 0.5
			// long.
			float rayLength = 0.4f + streetLifeHot.curSpeed * coreDeltaTime;
			float rayHeight = 0.4f;
			Vector3 origin = streetLifeHot.transform.position + Vector3.up * rayHeight;
			int layerMask = 1041;
			RaycastHit raycastHit;
			if (Physics.Raycast(origin, streetLifeHot.moveDir, out raycastHit, rayLength, layerMask))
			{
				streetLifeHot.collided = true;
				streetLifeHot.curSpeed = 0f;
				// On a hit, the entry is placed 0.42 (0.4 × 1.05) back from the hit point along
				// moveDir, then lowered by the ray height. This leaves it just short of the
				// obstacle at foot level.
				streetLifeHot.transform.position = raycastHit.point - 0.4f * streetLifeHot.moveDir * 1.05f - Vector3.up * rayHeight;
				return;
			}
			streetLifeHot.transform.position += streetLifeHot.moveDir * streetLifeHot.curSpeed * coreDeltaTime;
		}

		/// <summary>
		/// Speed is a magnitude along verticalDir, and only its upper bound is clamped. Every call
		/// clears isGrounded, which VerticalSpeed sets again only on a ground hit.
		/// </summary>
		public void ApplyVerticalSpeed(ref StreetLifeHot streetLifeHot, float coreDeltaTime)
		{
			streetLifeHot.verticalSpeed += streetLifeHot.verticalAcc * coreDeltaTime;
			if (streetLifeHot.verticalSpeed > streetLifeHot.maxVerticalSpeed)
			{
				streetLifeHot.verticalSpeed = streetLifeHot.maxVerticalSpeed;
			}
			streetLifeHot.transform.position += streetLifeHot.verticalDir * streetLifeHot.verticalSpeed * coreDeltaTime;
			streetLifeHot.isGrounded = false;
		}

		public void MoveAwayAnim(ref StreetLifeHot streetLifeHot)
		{
			streetLifeHot.currentAnim = streetLifeHot.moveAwayAnimation;
			streetLifeHot.anim.Play(streetLifeHot.currentAnim, 0, 0f);
		}

		public void MoveAwayIdleAnim(ref StreetLifeHot streetLifeHot)
		{
		}

		/// <summary>
		/// Entries on a path use the walk animation; all others idle.
		/// </summary>
		public int GetNormalAnimation(ref StreetLifeHot streetLifeHot)
		{
			int result = 0;
			if (streetLifeHot.moveAlongPoints != null)
			{
				result = streetLifeHot.walkAnimation;
			}
			else
			{
				result = streetLifeHot.idleAnimation;
			}
			return result;
		}

		/// <summary>
		/// Keeps the current state's normalizedTime, so switching between walk and idle does not
		/// jump. randomOffset replaces it with a random phase from 0 to 1.
		/// </summary>
		public void NormalAnim(ref StreetLifeHot streetLifeHot, bool randomOffset = false)
		{
			int normalAnimation = this.GetNormalAnimation(ref streetLifeHot);
			float normalizedTime = streetLifeHot.anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
			if (randomOffset)
			{
				normalizedTime = UnityEngine.Random.value;
			}
			streetLifeHot.currentAnim = normalAnimation;
			streetLifeHot.anim.Play(normalAnimation, 0, normalizedTime);
		}

		private static void PlayAnim(ref StreetLifeHot streetLifeHot, int animation, float normalizedTime = 0f)
		{
			streetLifeHot.currentAnim = animation;
			streetLifeHot.anim.Play(animation);
		}

		/// <summary>
		/// Returns true only if none of these is roughly on screen: the current position, the start
		/// position, the attached junk's position or origin, or the path mover's last position.
		/// This keeps ResetBack from moving anything the player could see.
		/// </summary>
		public bool IsNotInView(StreetLifeCluster cluster, ref StreetLifeHot streetLifeHot)
		{
			WorldHandler worldHandler = WorldHandler.instance;
			if (worldHandler.IsKindaInScreen(streetLifeHot.transform.position) || worldHandler.IsKindaInScreen(streetLifeHot.startPos))
			{
				return false;
			}
			if (streetLifeHot.attachedJunk != null && (worldHandler.IsKindaInScreen(streetLifeHot.attachedJunk.transform.position) || worldHandler.IsKindaInScreen(streetLifeHot.attachedJunk.originPosition)))
			{
				return false;
			}
			if (streetLifeHot.moveAlongPoints == null)
			{
				return true;
			}
			Vector3 moverLastPos = cluster.GetMoverLastPos(streetLifeHot.moveAlongPoints);
			return !worldHandler.IsKindaInScreen(moverLastPos);
		}

		/// <summary>
		/// Path entries turn their mover back on, and restart it when restartPath is set. Entries
		/// without a path jump back to their stored start position and rotation. The animation is
		/// reset with a random phase only when the activation object is active in the hierarchy.
		/// </summary>
		public void ResetBack(StreetLifeCluster cluster, ref StreetLifeHot streetLifeHot, bool restartPath = true)
		{
			streetLifeHot.isShook = false;
			streetLifeHot.wasShook = false;
			streetLifeHot.isGrounded = true;
			streetLifeHot.collided = false;
			streetLifeHot.trigger.enabled = true;
			if (streetLifeHot.moveAlongPoints != null)
			{
				cluster.SetMoverOff(streetLifeHot.moveAlongPoints, false);
				if (restartPath)
				{
					cluster.RestartMoverPath(streetLifeHot.moveAlongPoints);
				}
			}
			else
			{
				streetLifeHot.transform.position = streetLifeHot.startPos;
				streetLifeHot.transform.rotation = streetLifeHot.startRot;
			}
			if (streetLifeHot.activationGameObject.activeInHierarchy)
			{
				this.NormalAnim(ref streetLifeHot, true);
			}
			if (streetLifeHot.attachedJunk != null)
			{
				streetLifeHot.attachedJunk.Restore();
			}
		}

		/// <summary>
		/// Matches the 2-second spacing that Move applies to jostle sounds and crime reports.
		/// </summary>
		internal const float minAudioInterval = 2f;

		internal const float minJostleInterval = 2f;
	}
}
