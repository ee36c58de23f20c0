/*
 * Makes a graffiti spot act as a finisher tied to an optional encounter, enemy damager and enemy
 * extension. Unless the race-visibility flag is set, Awake starts a coroutine on Core that waits
 * for the world handler, and for decal renderers when decals are used, before applying default
 * data. SetState drives graffiti mode and marker visibility, signals the encounter, and passes
 * every new state to the enemy hooks. Reading, writing and scene registration happen only when the
 * race-visibility flag is set. The spot never gives rep, and enemies can never break away from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class GraffitiSpotFinisher : GraffitiSpot
	{
		public override void Awake()
		{
			base.Awake();
			// With the flag set, initialization is left to SetDefaultData, which keeps the stage
			// progress passed to it.
			if (!this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards)
			{
				Core.Instance.StartCoroutine(this.DelayInitialize());
			}
		}

		internal IEnumerator DelayInitialize()
		{
			// Polls once per frame, so default data is applied only after the world handler and
			// both decal renderers exist.
			while (WorldHandler.instance == null)
			{
				yield return null;
			}
			if (this.isUsingDecal)
			{
				while (this.topGraffiti.DecalRenderer == null || this.bottomGraffiti.DecalRenderer == null)
				{
					yield return null;
				}
			}
			this.InitializeFinisher(null);
			yield break;
		}

		internal void InitializeFinisher(StageProgress stageProgress = null)
		{
			// Calls the base method directly, because the override here would route back into
			// InitializeFinisher.
			base.SetDefaultData(stageProgress);
		}

		internal void ToggleRenderers(bool setActive)
		{
			// Only non-decal spots toggle the alternative plane renderers, and null entries are
			// skipped.
			if (!this.isUsingDecal)
			{
				for (int i = 0; i < this.decalTopPlaneAlternativeRenderer.Length; i++)
				{
					if (this.decalTopPlaneAlternativeRenderer[i] != null)
					{
						this.decalTopPlaneAlternativeRenderer[i].enabled = setActive;
					}
				}
				for (int j = 0; j < this.decalBottomPlaneAlternativeRenderer.Length; j++)
				{
					if (this.decalBottomPlaneAlternativeRenderer[j] != null)
					{
						this.decalBottomPlaneAlternativeRenderer[j].enabled = setActive;
					}
				}
			}
		}

		public override void SetState(GraffitiState setState)
		{
			this.state = setState;
			GraffitiState graffitiState = this.state;
			if (graffitiState != GraffitiState.NONE && graffitiState != GraffitiState.CANCEL)
			{
				if (graffitiState != GraffitiState.PAINTING)
				{
					if (graffitiState != GraffitiState.PAINTING_COMPLETE)
					{
						if (graffitiState == GraffitiState.FINISHED)
						{
							this.inGraffitiMode = false;
							// For race-visibility spots OnFinish runs only on the first finish,
							// because firstTime is cleared right after.
							if (this.ClaimedByPlayableCrew(false))
							{
								if (!this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards || this.firstTime)
								{
									this.OnFinish();
								}
							}
							this.firstTime = false;
							if (this.encounter)
							{
								this.ToggleMarker(false);
							}
							else
							{
								this.ToggleMarker(!this.ClaimedByPlayableCrew(false));
							}
						}
					}
					else if (this.encounter && (!this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards || this.firstTime))
					{
						// The claim result is sent to the encounter once for race-visibility
						// spots, after which the marker is hidden.
						this.encounter.GraffitiDoneSignal(this.ClaimedByPlayableCrew(true));
						this.ToggleMarker(false);
						this.marker.SetActive(false);
					}
					else
					{
						this.ToggleMarker(!this.ClaimedByPlayableCrew(false));
					}
				}
				else
				{
					this.inGraffitiMode = true;
					// While painting, the marker shows only when an AI player is painting during
					// an encounter.
					this.ToggleMarker(this.encounter && this.playerIsAI);
				}
			}
			else
			{
				this.inGraffitiMode = false;
				// NONE and CANCEL leave graffiti mode and show the marker only while the spot is
				// unclaimed.
				this.ToggleMarker(!this.ClaimedByPlayableCrew(false));
			}
			if (this.enemyDamager)
			{
				this.enemyDamager.SetGraffitiResult(this, this.state);
			}
			if (this.enemyExtension)
			{
				this.enemyExtension.SetGraffitiResult(this, this.state);
			}
			// Saves the new state for race-visibility spots.
			if (this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards)
			{
				this.WriteToData();
			}
		}

		public override void GiveRep(bool noRepPickup, bool oldBottomWasClaimedByPlayableCrew)
		{
		}

		public override void SetDefaultData(StageProgress stageProgress = null)
		{
			// Stage progress is forwarded only for race-visibility spots; otherwise null is
			// passed.
			this.InitializeFinisher(this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards ? stageProgress : null);
		}

		public override void ReadFromData()
		{
			if (this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards)
			{
				base.ReadFromData();
			}
		}

		public override void WriteToData()
		{
			if (this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards)
			{
				base.WriteToData();
			}
		}

		protected override void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			if (this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards)
			{
				base.OnRegisterToSceneObjectsRegister(sceneObjectsRegister);
			}
		}

		public override bool CanDoGraffiti(Player byPlayer)
		{
			bool result = true;
			if (this.encounter != null)
			{
				// A winnable encounter allows painting; otherwise a race-visibility spot allows it
				// only after the encounter stops and while it is claimed.
				result = (this.encounter.IsWinnable() || (this.raceEncounterGraffitiThatShouldRemainVisibleAfterwards && !this.encounter.IsRunning() && this.ClaimedByPlayableCrew(false)));
			}
			else if (this.inGraffitiMode || byPlayer.crew == this.topCrew)
			{
				result = false;
			}
			return result;
		}

		public override bool CanBreakAwayFromByEnemies()
		{
			return false;
		}

		internal EnemyGraffitiSpotDamager enemyDamager;

		internal EnemyExtension enemyExtension;

		internal Encounter encounter;

		public bool raceEncounterGraffitiThatShouldRemainVisibleAfterwards;
	}
}
