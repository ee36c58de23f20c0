/*
 * Turns animation events fired from clips on this object into player sound effects and hitbox
 * toggles. Init must run first; it finds the Player by searching from this object's grandparent
 * upward, and until a Player is found every handler returns without acting. String parameters name
 * AudioClipID members and are parsed case-insensitively, and a name that is not a member makes
 * Enum.Parse throw. The sound handlers differ only in which collection they use, whether they give
 * a clip index, and the final argument passed to the audio manager.
 */
using UnityEngine;

namespace Reptile
{
	public class AnimationEventRelay : MonoBehaviour
	{
		public void Init()
		{
			// The search starts at the grandparent, so this object must sit at least two levels
			// below a transform; GetComponentInParent checks the grandparent itself before moving
			// further up.
			player = transform.parent.parent.GetComponentInParent<Player>();
		}

		public void PlaySound(AnimationEvent animationEvent)
		{
			if (player == null)
			{
				return;
			}
			AudioClipID clipID = (AudioClipID)System.Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
			// Event integers are one-based: 3 selects index 2, while 0 and 1 both select index 0
			// because of the clamp.
			int soundIndex = Mathf.Max(0, animationEvent.intParameter - 1);
			SfxCollectionID collection = SfxCollectionID.GenericMovementSfx;
			player.AudioManager.PlaySfxGameplayByindex(collection, clipID, player.playerOneShotAudioSource, soundIndex, 0f);
		}

		public void PlaySoundMoveStyle(AnimationEvent animationEvent)
		{
			if (player == null)
			{
				return;
			}
			AudioClipID clipID = (AudioClipID)System.Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
			int soundIndex = Mathf.Max(0, animationEvent.intParameter - 1);
			// The collection is 8 plus the player's current move style value, so a style with
			// value 2 reads collection 10; the choice follows whichever style is active when the
			// event fires.
			SfxCollectionID collection = (SfxCollectionID)(8 + (int)player.moveStyle);
			player.AudioManager.PlaySfxGameplayByindex(collection, clipID, player.playerOneShotAudioSource, soundIndex, 0f);
		}

		public void PlaySoundRandomPitch(AnimationEvent animationEvent)
		{
			if (player == null)
			{
				return;
			}
			AudioClipID clipID = (AudioClipID)System.Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
			int soundIndex = Mathf.Max(0, animationEvent.intParameter - 1);
			SfxCollectionID collection = SfxCollectionID.GenericMovementSfx;
			// Identical to PlaySound except that 0.05 instead of 0 is passed as the final
			// argument.
			player.AudioManager.PlaySfxGameplayByindex(collection, clipID, player.playerOneShotAudioSource, soundIndex, 0.05f);
		}

		public void PlayRandomSound(string soundName)
		{
			if (player == null)
			{
				return;
			}
			AudioClipID clipID = (AudioClipID)System.Enum.Parse(typeof(AudioClipID), soundName, true);
			SfxCollectionID collection = SfxCollectionID.GenericMovementSfx;
			// No index is given here, so the choice among the collection's clips is left to
			// PlaySfxGameplay.
			player.AudioManager.PlaySfxGameplay(collection, clipID, player.playerOneShotAudioSource, 0f);
		}

		public void PlayRandomSoundMoveStyle(string soundName)
		{
			if (player == null)
			{
				return;
			}
			AudioClipID clipID = (AudioClipID)System.Enum.Parse(typeof(AudioClipID), soundName, true);
			SfxCollectionID collection = (SfxCollectionID)(8 + (int)player.moveStyle);
			player.AudioManager.PlaySfxGameplay(collection, clipID, player.playerOneShotAudioSource, 0f);
		}

		public void PlayRandomSoundRandomPitch(string soundName)
		{
			if (player == null)
			{
				return;
			}
			AudioClipID clipID = (AudioClipID)System.Enum.Parse(typeof(AudioClipID), soundName, true);
			SfxCollectionID collection = SfxCollectionID.GenericMovementSfx;
			player.AudioManager.PlaySfxGameplay(collection, clipID, player.playerOneShotAudioSource, 0.05f);
		}

		public void PlayFootstepSound()
		{
			if (player == null)
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_0_Default, AudioClipID.footstep, player.playerOneShotAudioSource, 0f);
		}

		// Bmx specific sound
		public void PlayPedalLeftSound()
		{
			if (player == null)
			{
				return;
			}
			// Pedal sounds are dropped while the player is airborne; the stride sounds below play
			// whether or not the player is grounded.
			if (!player.IsGrounded())
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.pedalLeft, player.playerOneShotAudioSource, 0f);
		}

		// Bmx specific sound
		public void PlayPedalRightSound()
		{
			if (player == null)
			{
				return;
			}
			if (!player.IsGrounded())
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.pedalRight, player.playerOneShotAudioSource, 0f);
		}

		public void PlayPedalLeftShortSound()
		{
			if (player == null)
			{
				return;
			}
			if (!player.IsGrounded())
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.PedalLeftShort, player.playerOneShotAudioSource, 0f);
		}

		public void PlayPedalRightShortSound()
		{
			if (player == null)
			{
				return;
			}
			if (!player.IsGrounded())
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.PedalRightShort, player.playerOneShotAudioSource, 0f);
		}

		// Inline specific sound
		public void PlayStrideLeftSound()
		{
			if (player == null)
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_3_Inline, AudioClipID.strideLeft, player.playerOneShotAudioSource, 0f);
		}

		// Inline specific sound
		public void PlayStrideRightSound()
		{
			if (player == null)
			{
				return;
			}
			player.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_3_Inline, AudioClipID.strideRight, player.playerOneShotAudioSource, 0f);
		}

		public void ActivateLeftLegCollider()
		{
			if (player == null)
			{
				return;
			}
			// Each Activate call has a matching Deactivate that the clip must also fire, or the
			// hitbox object stays active.
			player.hitboxLeftLeg.SetActive(true);
		}

		public void DeactivateLeftLegCollider()
		{
			if (player == null)
			{
				return;
			}
			player.hitboxLeftLeg.SetActive(false);
		}

		public void ActivateRightLegCollider()
		{
			if (player == null)
			{
				return;
			}
			player.hitboxRightLeg.SetActive(true);
		}

		public void DeactivateRightLegCollider()
		{
			if (player == null)
			{
				return;
			}
			player.hitboxRightLeg.SetActive(false);
		}

		public void ActivateUpperBodyCollider()
		{
			if (player == null)
			{
				return;
			}
			player.hitboxUpperBody.SetActive(true);
		}

		public void DeactivateUpperBodyCollider()
		{
			if (player == null)
			{
				return;
			}
			player.hitboxUpperBody.SetActive(false);
		}

		/// <summary>
		/// Set only by Init; every handler checks it for null, so events fired before Init are
		/// ignored.
		/// </summary>
		protected Player player;
	}
}
