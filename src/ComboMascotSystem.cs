/*
 * Runs a puzzle in which the player must high-five every child ComboMascot within one combo or air
 * trick to open two doors. A state machine driven by Core updates arms the mascots when a combo
 * starts, re-arms them when a new combo begins, and after the last hit waits 1.2 seconds before
 * opening the doors. Awake subscribes to the scene objects register. InitSceneObject hooks stage
 * initialization and updates and wires the mascots. OnStageInitialized fetches the player that the
 * update loop reads, so updates rely on it having run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Reptile
{
	public class ComboMascotSystem : MonoBehaviour, IInitializableSceneObject
	{
		public enum State
		{
			STANDBY,
			CHECKING_COMBO,
			SUCCESS_DECAY,
			DOOR_OPEN
		}

		public delegate void OnStartedComboDelegate(ComboMascotSystem comboMascotSystem);

		private bool isCheckingComboMascots;

		private State state;

		internal Player player;

		internal int mascotsHit;

		private float stateTimer;

		internal ComboMascot[] comboMascots;

		public ProgressObject door1;

		public ProgressObject door2;

		public PlayableDirector openDoorSequence;

		public UnityEvent OnOpenDoor;

		public bool IsCheckingComboMascots => isCheckingComboMascots;

		/// <summary>
		/// Static, so listeners hear from every system; raised on the first hit after
		/// isCheckingComboMascots was last cleared.
		/// </summary>
		public static event OnStartedComboDelegate OnStartedCombo;

		public void Awake()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
		}

		public void OnDestroy()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
			StageManager.OnStageInitialized -= OnStageInitialized;
			Core.OnUpdate -= ComboMascotDoorUpdate;
		}

		public virtual void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			sceneObjectsRegister.RegisterSceneObject(this);
		}

		public void InitSceneObject()
		{
			StageManager.OnStageInitialized += OnStageInitialized;
			Core.OnUpdate += ComboMascotDoorUpdate;
			// Mascot numbers follow child order, and the array length is the hit count needed.
			comboMascots = GetComponentsInChildren<ComboMascot>();
			for (int i = 0; i < comboMascots.Length; i++)
			{
				comboMascots[i].comboMascotSystem = this;
				comboMascots[i].num = i;
				comboMascots[i].SetState(ComboMascot.State.STANDBY);
			}
		}

		public void OnStageInitialized()
		{
			player = WorldHandler.instance.GetCurrentPlayer();
			// If door1 is already inactive at stage start, the mascots' parent objects are hidden.
			if (!door1.isActive)
			{
				TurnOffMascots();
			}
		}

		public void TurnOffMascots()
		{
			for (int i = 0; i < comboMascots.Length; i++)
			{
				comboMascots[i].transform.parent.gameObject.SetActive(value: false);
			}
		}

		public void ComboMascotDoorUpdate()
		{
			// The timer runs in every state but is only read in SUCCESS_DECAY; SetState zeroes it
			// on each change.
			stateTimer += Core.dt;
			switch (state)
			{
			case State.STANDBY:
				if (player.IsComboing() || player.ability == player.airTrickAbility)
				{
					SetState(State.CHECKING_COMBO);
				}
				break;
			case State.CHECKING_COMBO:
				if (!player.IsComboing() && player.ability != player.airTrickAbility)
				{
					SetState(State.STANDBY);
				}
				break;
			case State.SUCCESS_DECAY:
				if (stateTimer >= 1.2f)
				{
					SetState(State.DOOR_OPEN);
				}
				break;
			case State.DOOR_OPEN:
				// Waiting for the combo to end keeps STANDBY from instantly re-arming into
				// CHECKING_COMBO.
				if (!player.IsComboing())
				{
					SetState(State.STANDBY);
				}
				break;
			}
		}

		public void SetState(State setState)
		{
			// Repeat requests return early, so the timer is not reset and mascots are not
			// re-armed.
			if (setState == state)
			{
				return;
			}
			state = setState;
			stateTimer = 0f;
			switch (state)
			{
			case State.STANDBY:
			{
				isCheckingComboMascots = false;
				for (int k = 0; k < comboMascots.Length; k++)
				{
					comboMascots[k].SetState(ComboMascot.State.STANDBY);
				}
				break;
			}
			case State.CHECKING_COMBO:
			{
				// Each new combo restarts the count and re-arms every mascot, including ones hit
				// in an earlier combo.
				mascotsHit = 0;
				for (int j = 0; j < comboMascots.Length; j++)
				{
					comboMascots[j].SetState(ComboMascot.State.READY);
				}
				break;
			}
			case State.SUCCESS_DECAY:
				isCheckingComboMascots = true;
				break;
			case State.DOOR_OPEN:
			{
				isCheckingComboMascots = false;
				SequenceHandler.instance.StartEnteringSequence(openDoorSequence, null, true, false, true, true, true, null, true, false, null, false);
				// Once door1 is inactive, later SignalMascotHit calls skip the progress check.
				door1.MakeUnactive();
				door2.MakeUnactive();
				TurnOffMascots();
				OnOpenDoor.Invoke();
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.MascotUnlock, 0f);
				break;
			}
			}
		}

		public void SignalMascotHit()
		{
			// Every hit is counted, but progress is only checked while door1 is active.
			mascotsHit++;
			if (door1.isActive)
			{
				HandleDoorStillActive();
			}
		}

		private void HandleDoorStillActive()
		{
			AttemptStartComboMascotTrack();
			isCheckingComboMascots = true;
			// With three mascots, the third hit within one combo moves CHECKING_COMBO to
			// SUCCESS_DECAY.
			if (mascotsHit >= comboMascots.Length && state == State.CHECKING_COMBO)
			{
				SetState(State.SUCCESS_DECAY);
			}
		}

		private void AttemptStartComboMascotTrack()
		{
			// Checked before HandleDoorStillActive sets the flag, so only the first hit of a run
			// raises the event.
			if (!isCheckingComboMascots && ComboMascotSystem.OnStartedCombo != null)
			{
				ComboMascotSystem.OnStartedCombo(this);
			}
		}
	}
}
