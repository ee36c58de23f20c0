using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	/// <summary>
	/// A scene event the story can open, gate behind a REP requirement and point objectives at.
	/// Each is saved per stage under its uid and updated every frame by the world handler.
	/// </summary>
	public abstract class GameplayEvent : AProgressable, IInitializableSceneObject
	{
		/// <summary>
		/// Opened by the story. A closed event stays hidden and counts for no objective.
		/// </summary>
		public bool canOpen = true;

		/// <summary>
		/// Stage REP needed before the event opens; 0 or less means none.
		/// </summary>
		public int requirement;

		public Story.ObjectiveID beTargetForObjective = Story.ObjectiveID.NONE;

		public PlayableDirector openingSequence;

		/// <summary>
		/// Cleared while another encounter runs.
		/// </summary>
		internal bool available = true;

		protected override void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			base.OnRegisterToSceneObjectsRegister(sceneObjectsRegister);
			sceneObjectsRegister.RegisterGameplayEvent(this);
		}

		public virtual void InitSceneObject()
		{
		}

		#region Progress

		/// <summary>
		/// An event without saved state keeps these empty.
		/// </summary>
		public override void SetDefaultData(StageProgress stageProgress)
		{
		}

		public override void ReadFromData()
		{
		}

		public override void WriteToData()
		{
		}

		#endregion

		public virtual void UpdateGameplayEvent()
		{
		}

		public bool HasActiveREPRequirement()
		{
			return available && canOpen && requirement > 0;
		}

		public bool REPRequirementMet()
		{
			return requirement <= 0 || Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().reputation >= requirement;
		}

		/// <summary>
		/// Shows the event again only when it can open.
		/// </summary>
		internal virtual void SetAvailable(bool set)
		{
			available = set;
			gameObject.SetActive(set && canOpen);
		}

		public virtual void AllowOpen()
		{
			canOpen = true;
			SetAvailable(available);
			WriteToData();
		}

		#region Sequence related

		public virtual void EnterSequence(PlayableDirector sequence)
		{
		}

		public virtual void ExitSequence(PlayableDirector sequence, bool invokeEvent = true, bool restartCurrentEncounter = false)
		{
			SequenceHandler.instance.LetPlayerExitSequence();
			if (restartCurrentEncounter && WorldHandler.instance.currentEncounter != null)
			{
				WorldHandler.instance.currentEncounter.ActivateEncounter();
			}
		}

		#endregion
	}
}
