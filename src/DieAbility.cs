/*
 * Death sequence. The start hook plays shake, voice and animation, removes cuffs and launches a
 * coroutine. After a short delay, which is skipped if the player was caught, the coroutine clears
 * wanted status and menus, switches the camera to a solid background and pauses the game. It then
 * shows the die menu and later activates it.
 */
using System.Collections;
using UnityEngine;


namespace Reptile
{
	public class DieAbility : Ability
	{
		private UIManager uIManager;

		private int dieHash = Animator.StringToHash("die");

		public DieAbility(Player player)
			: base(player)
		{
		}


		public override void Init()
		{
			normalMovement = true;
			normalRotation = false;
			canStartGrind = false;
			canStartWallrun = false;
			uIManager = Core.Instance.UIManager;
			targetSpeed = 0f;
		}


		public override void OnStartAbility()
		{
			p.SwitchToEquippedMovestyle(false, false, true, true);
			p.StartScreenShake(ScreenShakeType.MEDIUM, 0.6f, false);
			p.PlayVoice(AudioClipID.VoiceDie, VoicePriority.DIE, true);
			p.PlayAnim(dieHash, false, false, -1f);
			p.RemoveAllCuffs(null);
			p.StartCoroutine(UpdateAbilityDuringPause());
		}


		/// <summary>
		/// Timers accumulate Time.deltaTime once per frame. The waits are 0.5 s (skipped when
		/// caught), then 3 s before showing the die menu, then 2 s more before activating it.
		/// </summary>
		private IEnumerator UpdateAbilityDuringPause()
		{
			float timer = 0f;
			if (!p.caughtAbility.caught)
			{
				while (timer <= 0.5f)
				{
					timer += Time.deltaTime;
					yield return null;
				}
			}
			WantedManager.instance.StopPlayerWantedStatus(true);
			uIManager.PopAllMenusInstant();
			p.phone.TurnOff(false);
			p.ui.TurnOn(false);
			Core core = Core.Instance;
			int cullingLayers = 32768;
			p.cam.cam.clearFlags = CameraClearFlags.SolidColor;
			p.cam.cam.backgroundColor = EffectsUI.niceBlack;
			// The camera draws only the layers in cullingLayers, over a solid background.
			p.cam.cam.cullingMask = cullingLayers;
			core.BaseModule.PauseGame(PauseType.GameOver);
			p.anim.speed = 1f;
			timer = 0f;
			while (timer <= 3f)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			uIManager.ShowDieMenu();
			timer = 0f;
			while (timer <= 2f)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			uIManager.ActivateDieMenu();
			yield break;
		}

	}

}
