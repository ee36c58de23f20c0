/*
 * A mascot that a human player can high-five, while comboing or air-tricking, once it is READY. A
 * hit plays animation, hitpause, shake, effect and sound, then reports to the owning
 * ComboMascotSystem, which sets this mascot's owner, index and state.
 */
using UnityEngine;

namespace Reptile
{
	public class ComboMascot : MonoBehaviour
	{
		public enum State
		{
			NONE,
			STANDBY,
			READY,
			HIT,
			COMPLETE
		}

		internal State state;

		internal ComboMascotSystem comboMascotSystem;

		internal int num;

		public Transform highfivePoint;

		private string curAnim;

		public Animation anim;

		public GameObject hitEffect;

		public AudioClipID hitSound;

		public AudioSource audioSource;

		public void OnTriggerEnter(Collider other)
		{
			// Only READY mascots react, and only to colliders on the two layers checked here.
			if (state != State.READY || (other.gameObject.layer != 18 && other.gameObject.layer != 9))
			{
				return;
			}
			Player touchingPlayer = other.gameObject.GetComponentInParent<Player>();
			// AI players never count.
			if (!touchingPlayer.isAI && (touchingPlayer.IsComboing() || touchingPlayer.ability == touchingPlayer.airTrickAbility))
			{
				SetState(State.HIT);
			}
		}

		public void SetState(State setState)
		{
			// Repeating the current state does nothing, so a mascot registers at most one hit
			// until it is moved out of HIT.
			if (setState == state)
			{
				return;
			}
			state = setState;
			switch (state)
			{
			case State.STANDBY:
				PlayAnim("idle");
				break;
			case State.READY:
				PlayAnim("idle");
				break;
			case State.HIT:
				comboMascotSystem.player.HitHighfive();
				PlayAnim("spin");
				comboMascotSystem.player.StartHitpause(0.05f);
				comboMascotSystem.player.StartScreenShake(ScreenShakeType.LIGHT, 0.2f, false);
				if ((bool)hitEffect)
				{
					Object.Instantiate(hitEffect, highfivePoint.position, highfivePoint.rotation);
				}
				if (hitSound != AudioClipID.NONE)
				{
					// Pitch rises 0.07 per mascot already hit this run: with two hit before, pitch
					// is 1.14.
					Core.Instance.AudioManager.PlaySfxGameplayPitched(SfxCollectionID.EnvironmentSfx, hitSound, audioSource, 1f + 0.07f * (float)comboMascotSystem.mascotsHit);
				}
				// Must follow the pitch line, since it increments mascotsHit.
				comboMascotSystem.SignalMascotHit();
				break;
			}
		}

		public void PlayAnim(string animName)
		{
			curAnim = animName;
			anim.CrossFade(animName, 0.35f);
		}
	}
}
