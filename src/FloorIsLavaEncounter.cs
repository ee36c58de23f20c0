/*
 * Runs a chain of track setups one at a time, with each setup holding a graffiti spot and a child
 * named "spawner". Init caches those and hides every setup. The main event then activates track 0.
 * Each update sends the player back to the current spawner on touching low ground, and moves to
 * the next track once its spot is claimed. Claiming the last track's spot enters success decay.
 */
using UnityEngine;

namespace Reptile
{
	public class FloorIsLavaEncounter : Encounter
	{
		public GameObject[] trackSetups;

		GraffitiSpot[] graffitiSpots;
		Transform[] spawners;
		int atTrack;

		public override void InitSceneObject()
		{
			graffitiSpots = new GraffitiSpot[trackSetups.Length];
			spawners = new Transform[trackSetups.Length];
			for (int i = 0; i < trackSetups.Length; i++)
			{
				graffitiSpots[i] = trackSetups[i].GetComponentInChildren<GraffitiSpot>();
				spawners[i] = trackSetups[i].transform.FindRecursive("spawner");
				// Spawners are used only as placement targets, so they stay hidden.
				spawners[i].gameObject.SetActive(false);
				trackSetups[i].SetActive(false);
			}
			base.InitSceneObject();
		}

		public override void StartMainEvent()
		{
			StartTrack(0);
			base.StartMainEvent();
		}

		public override void UpdateMainEvent()
		{

			// Being grounded at or below height 0.25 counts as touching the floor.
			if(player.IsGrounded() && player.tf.position.y <= 0.25f) ReadyPlayer();
			if(graffitiSpots[atTrack].ClaimedByPlayableCrew())
			{
				if(atTrack >= trackSetups.Length-1) SetEncounterState(EncounterState.MAIN_EVENT_SUCCES_DECAY);
				else StartTrack(atTrack+1);
			}
			base.UpdateMainEvent();
		}

		public void StartTrack(int num)
		{
			SetTrackSetup(num);
			ReadyPlayer();
		}

		public void SetTrackSetup(int num)
		{
			for (int i = 0; i < trackSetups.Length; i++)
			{
				// Only the track at index num stays active.
				trackSetups[i].SetActive(i==num);
			}
			atTrack = num;
		}

		public void ReadyPlayer()
		{
			WorldHandler.instance.PlaceCurrentPlayerAt(spawners[atTrack], true);
		}
	}
}
