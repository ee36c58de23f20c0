/*
 * Dance emote driven by a timed state machine. SetState does each state's one-time entry work and
 * resets stateTimer, while UpdateAbility moves SELECT to CHOSEN to DANCE to END, or SELECT to
 * CANCEL, once the timer passes each threshold. The dance menu is pushed on entry and popped on a
 * choice or on stop, and a controller map stays enabled for the whole ability. After END the
 * ability stops itself and may hand over to character select or the wanted sequence.
 */
using Rewired;
using UnityEngine;


namespace Reptile
{
	public class DanceAbility : Ability
	{
		public enum State
		{
			SELECT,
			CHOSEN,
			DANCE,
			END,
			CANCEL
		}


		public bool triggerDanceConversationStarter;

		public DanceAbility.State state;

		public int danceNumber;

		public float stateTimer;

		private GameInput gameInput;

		private DanceAbilityUI danceUI;

		private UIManager uIManager;

		private AudioManager audioManager;

		private SaveManager saveManager;

		private int[] danceHashes;

		private int idleHash = Animator.StringToHash("idle");


		public DanceAbility(Player player)
			: base(player)
		{
			gameInput = Core.Instance.GameInput;
			uIManager = Core.Instance.UIManager;
			danceUI = uIManager.danceAbilityUI;
			audioManager = Core.Instance.AudioManager;
			saveManager = Core.Instance.SaveManager;
		}


		public override void Init()
		{
			normalMovement = true;
			normalRotation = false;
			targetSpeed = 0f;
			// Builds one animator hash for each index 0 to 5 from the lowercased name of the
			// Dances value cast from that index, so danceNumber picks an animation by position.
			danceHashes = new int[6];
			for (int i = 0; i < 6; i++)
			{
				danceHashes[i] = Animator.StringToHash(((Dances)i).ToString().ToLowerInvariant());
			}
		}


		public override void OnStartAbility()
		{
			p.phone.TurnOff(false);
			danceNumber = 0;
			p.SwitchToEquippedMovestyle(false, false, true, true);
			p.PlayAnim(p.characterVisual.bounceAnimHash, false, false, -1f);
			SetState(DanceAbility.State.SELECT);
			gameInput.EnableControllerMap(1, 0);
			p.ui.TurnOn(false);
		}


		public void SetState(DanceAbility.State setState)
		{
			state = setState;
			switch (state)
			{
			case State.SELECT:
				triggerDanceConversationStarter = false;
				uIManager.PushNewMenu(danceUI);
				break;
			case State.CHOSEN:
				triggerDanceConversationStarter = false;
				danceNumber = danceUI.GetCurrentSelectedOption();
				uIManager.PopCurrentMenu();
				audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.confirm, 0f);
				// A negative selection plays idle and goes straight to END, skipping DANCE. The
				// nested SetState(END) resets stateTimer before this call resets it again, so END
				// still starts from zero.
				if (danceNumber >= 0)
				{
					p.PlayAnim(danceHashes[danceNumber], false, false, -1f);
				}
				else
				{
					p.PlayAnim(idleHash, false, false, -1f);
					SetState(DanceAbility.State.END);
				}
				break;
			case State.DANCE:
				triggerDanceConversationStarter = false;
				p.PlayVoice(AudioClipID.VoiceCombo, VoicePriority.MOVEMENT, true);
				break;
			case State.END:
				triggerDanceConversationStarter = true;
				break;
			case State.CANCEL:
				break;
			}
			stateTimer = 0f;
		}


		public override void UpdateAbility()
		{
			stateTimer += Core.dt;
			switch (state)
			{
			case State.SELECT:
				// The menu is not read during the first half second in SELECT.
				if (stateTimer > 0.5f)
				{
					if (danceUI.IsOptionSelected())
					{
						SetState(DanceAbility.State.CHOSEN);
						return;
					}
					if (danceUI.HasCancelled())
					{
						SetState(DanceAbility.State.CANCEL);
						return;
					}
				}
				break;
			case State.CHOSEN:
				if (stateTimer > 0.25f)
				{
					SetState(DanceAbility.State.DANCE);
					return;
				}
				break;
			case State.DANCE:
				if (stateTimer > 1.5f)
				{
					SetState(DanceAbility.State.END);
					return;
				}
				break;
			case State.END:
				if (stateTimer > 0.5f)
				{
					p.StopCurrentAbility();
					p.phone.AllowPhone(true, false, true);
					// With character select unlocked, a combat encounter at a select spot diverts
					// into the wanted sequence. Otherwise an allowed spot is discovered if needed,
					// then entered directly, or through the wanted sequence if the player is
					// wanted.
					if (!saveManager.CurrentSaveSlot.characterSelectLocked)
					{
						if (p.inCharacterSelectSpot && WorldHandler.instance.currentEncounter is CombatEncounter)
						{
							SequenceHandler.instance.StartEnteringSequence(p.CharacterSelectWanted, null, false, false, false, false, true, null, true, false, null, false);
							return;
						}
						if (p.characterSelectAbility.CanStartHere() && p.sequenceState == SequenceState.NONE)
						{
							if (!p.inCharacterSelectSpot.discovered)
							{
								p.inCharacterSelectSpot.Discover();
							}
							if (p.characterSelectAbility.CanStartAtWantedLevel())
							{
								p.ActivateAbility(p.characterSelectAbility);
								return;
							}
							SequenceHandler.instance.StartEnteringSequence(p.CharacterSelectWanted, null, false, false, false, false, true, null, true, false, null, false);
							return;
						}
					}
				}
				break;
			case State.CANCEL:
				if (stateTimer > 0.2f)
				{
					p.phone.AllowPhone(true, false, true);
					p.StopCurrentAbility();
					audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel, 0f);
				}
				break;
			}
		}


		public override void OnStopAbility()
		{
			gameInput.DisableControllerMap(1, 0);
			p.ui.TurnOn(true);
			// After CHOSEN the dance menu is already popped, so it is removed here only when it is
			// still on top or mid-transition.
			if (uIManager.IsTopMenu(danceUI))
			{
				uIManager.PopCurrentMenu();
			}
			else if (uIManager.IsMenuTransitioning(danceUI))
			{
				uIManager.PopMenu(danceUI);
			}
			triggerDanceConversationStarter = false;
			base.OnStopAbility();
		}


		public override bool CheckActivation()
		{
			bool danceMenuBusy = uIManager.IsMenuTransitioning(danceUI) || danceUI.IsEnabled;
			// Needs a fresh dance press, a grounded player, an idle dance menu and an unlocked
			// ability. When the phone is on, a joystick controller also blocks activation.
			if (p.danceButtonNew && p.IsGrounded() && !danceMenuBusy && !locked)
			{
				if (!p.phone.IsOn || gameInput.GetCurrentControllerType(0) != ControllerType.Joystick)
				{
					p.ActivateAbility(this);
					return true;
				}
			}
			return false;
		}

	}

}
