/*
 * Drives an encounter built around a graffiti finisher spot. Init links the spot to this encounter
 * and hides it. Activation shows and clears the spot, sets the camera to clear nothing and raises
 * its far clip plane to 1500 after saving the old one. Entering DORMANT restores the skybox and
 * the saved plane. Until the first checkpoint, silence may play, and StartCustomTrack starts the
 * real track later.
 */
using UnityEngine;

namespace Reptile
{
	public class DreamEncounter : Encounter
	{
		public override void InitSceneObject()
		{
			graffitiSpot.encounter = this;
			graffitiSpot.gameObject.SetActive(false);
			outroDelay = 0f;
			base.InitSceneObject();
		}

		public override void StartMainEvent()
		{
			// Silence plays while currentCheckpoint is -1 and the flag is set.
			if (currentCheckpoint == -1 && startMusicAfterFirstCheckpoint)
			{
				Core.Instance.AudioManager.StartCustomTrack(Core.Instance.AudioManager.MusicLibraryPlayer.GetMusicTrackByID(MusicTrackID.Silence_Music), ref customMusicTrackInstance);
			}
			else
			{
				Core.Instance.AudioManager.StartCustomTrack(customMusicTrack, ref customMusicTrackInstance);
			}
			base.StartMainEvent();
		}

		public override void UpdateMainEvent()
		{
			base.UpdateMainEvent();
		}

		public override void EnterEncounterState(Encounter.EncounterState setState)
		{
			// INTRO reopens the spot and wipes its paint for a fresh attempt.
			if (setState == Encounter.EncounterState.INTRO)
			{
				graffitiSpot.MakeOpen();
				graffitiSpot.ClearPaint();
				graffitiSpot.SetState(GraffitiState.NONE);
			}
			if (setState == Encounter.EncounterState.DORMANT)
			{
				WorldHandler.instance.GetCurrentPlayer().cam.cam.clearFlags = CameraClearFlags.Skybox;
				// Restores the saved plane, or 1000 if activation never ran.
				WorldHandler.instance.GetCurrentPlayer().cam.cam.farClipPlane = defaultfarClipPlane;
			}
			base.EnterEncounterState(setState);
		}

		public override void ResetEncounter()
		{
			// Resets only the spot, without calling the base reset.
			graffitiSpot.ClearPaint();
			graffitiSpot.SetState(GraffitiState.NONE);
			graffitiSpot.gameObject.SetActive(false);
		}

		public override void ActivateEncounter()
		{
			graffitiSpot.gameObject.SetActive(true);
			graffitiSpot.ClearPaint();
			WorldHandler.instance.GetCurrentPlayer().cam.cam.clearFlags = CameraClearFlags.Nothing;
			// The current value is saved before being overwritten so DORMANT can restore it.
			defaultfarClipPlane = WorldHandler.instance.GetCurrentPlayer().cam.cam.farClipPlane;
			WorldHandler.instance.GetCurrentPlayer().cam.cam.farClipPlane = 1500f;
			base.ActivateEncounter();
		}

		public override void TriggerDetectPlayer(Collider trigger, Player player)
		{
			if (state == Encounter.EncounterState.OPEN)
			{
				ActivateEncounter();
			}
		}

		public override void CheatComplete()
		{
			// Places the player 3 units in front of the spot, facing it.
			WorldHandler.instance.PlaceCurrentPlayerAt(graffitiSpot.transform.position + graffitiSpot.transform.forward * 3f, Quaternion.LookRotation(graffitiSpot.transform.forward * -1f), true);
		}

		public void StartCustomTrack()
		{
			Core.Instance.AudioManager.StartCustomTrack(customMusicTrack, ref customMusicTrackInstance);
		}

		public GraffitiSpotFinisher graffitiSpot;

		private float defaultfarClipPlane = 1000f;

		[SerializeField]
		private bool startMusicAfterFirstCheckpoint = true;
	}
}
