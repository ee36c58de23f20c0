using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	/// <summary>
	/// A wall the player (or an AI) paints. The painted piece claims the spot for the painter's
	/// crew; a new claim by the player's crew gives the stage REP for the spot's size. The crews,
	/// the art and whether the spot is open are saved per stage.
	/// </summary>
	public class GraffitiSpot : AProgressable, IInitializableSceneObject
	{
		public enum AttachType
		{
			NONE,
			COPS
		}

		/// <summary>
		/// One painted layer; DecalRenderer is set once the decal is ready.
		/// </summary>
		[Serializable]
		public class GraffitiDecal
		{
			public Renderer DecalRenderer;
		}

		public GraffitiSize size;
		public AttachType attachedTo;
		public Story.ObjectiveID beTargetForObjective = Story.ObjectiveID.NONE;
		public bool deactivateDuringEncounters;
		public bool isOpen = true;

		/// <summary>
		/// Lets a crew paint over its own piece.
		/// </summary>
		public bool allowRedo;

		/// <summary>
		/// AI players painting along take one of its children each.
		/// </summary>
		public Transform extraSlotsContainer;

		public GameObject marker;
		public GameObject repPickup;
		public UnityEvent onFinish = new UnityEvent();

		public bool isUsingDecal;
		public GraffitiDecal topGraffiti = new GraffitiDecal();
		public GraffitiDecal bottomGraffiti = new GraffitiDecal();
		public Renderer[] decalTopPlaneAlternativeRenderer = new Renderer[0];
		public Renderer[] decalBottomPlaneAlternativeRenderer = new Renderer[0];

		internal Crew topCrew;
		internal Crew bottomCrew;
		internal GraffitiArt topGraffitiArt;
		internal GraffitiArt bottomGraffitiArt;
		internal GraffitiState state = GraffitiState.NONE;
		internal bool firstTime = true;
		internal bool inGraffitiMode;
		internal bool playerIsAI;
		internal Player lastPlayerToPaint;

		private Player[] extraSlotPlayers = new Player[0];
		private int repToSpawn;

		public GraffitiArtInfo GraffitiArtInfo
		{
			get { return WorldHandler.instance.graffitiArtInfo; }
		}

		public override void Awake()
		{
			base.Awake();
			if (extraSlotsContainer != null)
			{
				extraSlotPlayers = new Player[extraSlotsContainer.childCount];
			}
		}

		protected override void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			base.OnRegisterToSceneObjectsRegister(sceneObjectsRegister);
			sceneObjectsRegister.RegisterGraffitiSpot(this);
		}

		public void InitSceneObject()
		{
			ToggleMarker(!ClaimedByPlayableCrew());
		}

		/// <summary>
		/// REP a new claim gives.
		/// </summary>
		public static int GetREP(GraffitiSize size)
		{
			switch (size)
			{
				case GraffitiSize.M:
					return 4;
				case GraffitiSize.L:
					return 6;
				case GraffitiSize.XL:
					return 10;
				default:
					return 2;
			}
		}

		#region Progress

		/// <summary>
		/// Without stage progress only the spot is reset; the data it has stays.
		/// </summary>
		public override void SetDefaultData(StageProgress stageProgress = null)
		{
			if (stageProgress != null)
			{
				progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.GRAFFITI_SPOT_PROGRESS);
			}
			isOpen = true;
			firstTime = true;
			ClearPaint();
			state = GraffitiState.NONE;
			inGraffitiMode = false;
			ToggleMarker(true);
			if (progressableData != null)
			{
				FillData();
			}
		}

		public override void ReadFromData()
		{
			GraffitiSpotProgress progress = (GraffitiSpotProgress)progressableData;
			isOpen = progress.isOpen;
			firstTime = progress.firstTime;
			topCrew = progress.topCrew;
			bottomCrew = progress.bottomCrew;
			topGraffitiArt = FindArt(progress.topGraffitiArt);
			bottomGraffitiArt = FindArt(progress.bottomGraffitiArt);
			ShowArt(decalTopPlaneAlternativeRenderer, topGraffiti, topGraffitiArt);
			ShowArt(decalBottomPlaneAlternativeRenderer, bottomGraffiti, bottomGraffitiArt);
			state = bottomGraffitiArt != null ? GraffitiState.FINISHED : GraffitiState.NONE;
			gameObject.SetActive(isOpen);
			ToggleMarker(!ClaimedByPlayableCrew());
		}

		public override void WriteToData()
		{
			if (progressableData == null)
			{
				return;
			}
			FillData();
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		private void FillData()
		{
			GraffitiSpotProgress progress = (GraffitiSpotProgress)progressableData;
			progress.isOpen = isOpen;
			progress.firstTime = firstTime;
			progress.topCrew = topCrew;
			progress.bottomCrew = bottomCrew;
			progress.topGraffitiArt = topGraffitiArt != null ? topGraffitiArt.title : string.Empty;
			progress.bottomGraffitiArt = bottomGraffitiArt != null ? bottomGraffitiArt.title : string.Empty;
		}

		private GraffitiArt FindArt(string title)
		{
			return string.IsNullOrEmpty(title) ? null : GraffitiArtInfo.FindByTitle(title);
		}

		#endregion

		#region Painting

		public bool ClaimedByPlayableCrew(bool byTopCrew = false)
		{
			Crew crew = byTopCrew ? topCrew : bottomCrew;
			return crew == Crew.PLAYERS || crew == Crew.ROGUE;
		}

		public bool IsFinished()
		{
			return state == GraffitiState.FINISHED;
		}

		public virtual bool CanDoGraffiti(Player byPlayer)
		{
			return isOpen && !inGraffitiMode && (allowRedo || byPlayer.crew != bottomCrew);
		}

		public virtual bool CanBreakAwayFromByEnemies()
		{
			return true;
		}

		/// <summary>
		/// An AI joining a spot someone already paints takes a free extra slot and gets its
		/// index; everyone else starts the painting and gets -1.
		/// </summary>
		public int StartGraffitiMode(Player player)
		{
			if (player.isAI && inGraffitiMode)
			{
				for (int i = 0; i < extraSlotPlayers.Length; i++)
				{
					if (extraSlotPlayers[i] == null)
					{
						extraSlotPlayers[i] = player;
						return i;
					}
				}
			}
			playerIsAI = player.isAI;
			SetState(GraffitiState.PAINTING);
			return -1;
		}

		public void FreeExtraSlot(int slot)
		{
			if (slot >= 0 && slot < extraSlotPlayers.Length)
			{
				extraSlotPlayers[slot] = null;
			}
		}

		/// <summary>
		/// Keeps the AI players in extra slots slashing while the player's graffiti game runs.
		/// </summary>
		public void ManualAnimateExtraSlotAIPlayers()
		{
			for (int i = 0; i < extraSlotPlayers.Length; i++)
			{
				if (extraSlotPlayers[i] != null)
				{
					extraSlotPlayers[i].pseudoGraffitiAbility.Animate(true);
				}
			}
		}

		/// <summary>
		/// The player gave up: the AI players in extra slots complete their pieces.
		/// </summary>
		public void ManualLetExtraSlotAIPlayersFinish()
		{
			for (int i = 0; i < extraSlotPlayers.Length; i++)
			{
				Player player = extraSlotPlayers[i];
				if (player != null)
				{
					player.pseudoGraffitiAbility.CompletePainting();
					player.pseudoGraffitiAbility.Finish();
				}
			}
		}

		/// <summary>
		/// Stops every AI player in an extra slot but the one given.
		/// </summary>
		public void ReleaseExtraSlotPlayers(Player exceptPlayer)
		{
			for (int i = 0; i < extraSlotPlayers.Length; i++)
			{
				Player player = extraSlotPlayers[i];
				if (player != null && player != exceptPlayer)
				{
					player.StopCurrentAbility();
					extraSlotPlayers[i] = null;
				}
			}
		}

		public Vector3 GetGraffitiSpotPlayerPos()
		{
			return transform.position + transform.forward - transform.up;
		}

		/// <summary>
		/// The piece claims the spot for the crew; the player is null when the graffiti game
		/// painted it. A finisher tells its encounter who painted it.
		/// </summary>
		public void Paint(Crew crew, GraffitiArt art, Player player)
		{
			ShowPaint(crew, art, player);
			SetState(GraffitiState.PAINTING_COMPLETE);
		}

		private void ShowPaint(Crew crew, GraffitiArt art, Player player)
		{
			topCrew = bottomCrew = crew;
			topGraffitiArt = bottomGraffitiArt = art;
			ShowArt(decalTopPlaneAlternativeRenderer, topGraffiti, art);
			ShowArt(decalBottomPlaneAlternativeRenderer, bottomGraffiti, art);
			if (player != null)
			{
				lastPlayerToPaint = player;
			}
		}

		public void SetToPlayerGraffiti()
		{
			ShowPaint(Crew.PLAYERS, GraffitiArtInfo.FindCrewArt(Crew.PLAYERS, size), null);
			WriteToData();
		}

		public void ClearPaint()
		{
			topCrew = bottomCrew = Crew.NONE;
			topGraffitiArt = bottomGraffitiArt = null;
			ShowArt(decalTopPlaneAlternativeRenderer, topGraffiti, null);
			ShowArt(decalBottomPlaneAlternativeRenderer, bottomGraffiti, null);
		}

		private void ShowArt(Renderer[] renderers, GraffitiDecal decal, GraffitiArt art)
		{
			if (isUsingDecal)
			{
				renderers = new Renderer[] { decal.DecalRenderer };
			}
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i] != null)
				{
					renderers[i].enabled = art != null;
					if (art != null)
					{
						renderers[i].sharedMaterial = art.graffitiMaterial;
					}
				}
			}
		}

		public void SetLastPlayer(Player player)
		{
			lastPlayerToPaint = player;
		}

		/// <summary>
		/// A new claim by a playable crew gives the stage the size's REP: at once, unless REP pickups
		/// spawn for it (each one picked up gives a point). Without a REP pickup it shows at once;
		/// otherwise SpawnRep shows it.
		/// </summary>
		public virtual void GiveRep(bool noRepPickup, bool oldBottomWasClaimedByPlayableCrew)
		{
			Core.Instance.SaveManager.PlayerStats.graffitiStats.Notify(GraffitiEvent.COMPLETE, this);
			WantedManager.instance.CrimePerpetrated((WantedManager.Crime)size);
			if (oldBottomWasClaimedByPlayableCrew)
			{
				return;
			}
			int rep = GetREP(size);
			if (noRepPickup || repPickup == null)
			{
				Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().AddRep(rep);
			}
			if (noRepPickup)
			{
				WorldHandler.instance.GetCurrentPlayer().ShowAddRep(rep);
			}
			else
			{
				repToSpawn = rep;
			}
		}

		/// <summary>
		/// One REP pickup per point of the last claim flies to the player.
		/// </summary>
		public void SpawnRep()
		{
			if (repToSpawn > 0 && repPickup == null)
			{
				WorldHandler.instance.GetCurrentPlayer().ShowAddRep(repToSpawn);
			}
			for (int i = 0; i < repToSpawn && repPickup != null; i++)
			{
				Instantiate(repPickup, transform.position + transform.forward, transform.rotation);
			}
			repToSpawn = 0;
		}

		public virtual void SetState(GraffitiState setState)
		{
			state = setState;
			switch (setState)
			{
				case GraffitiState.PAINTING:
					inGraffitiMode = true;
					ToggleMarker(false);
					break;
				case GraffitiState.FINISHED:
					inGraffitiMode = false;
					if (ClaimedByPlayableCrew() && firstTime)
					{
						OnFinish();
						firstTime = false;
					}
					ToggleMarker(!ClaimedByPlayableCrew());
					WriteToData();
					PlayerAchievements achievements = WorldHandler.instance.GetCurrentPlayer()?.GetComponent<PlayerAchievements>();
					if (ClaimedByPlayableCrew() && achievements != null)
					{
						achievements.CheckStageGraffitiAchievement();
					}
					if (WorldHandler.instance.StoryManager != null)
					{
						WorldHandler.instance.StoryManager.UpdateObjectives();
					}
					break;
				case GraffitiState.NONE:
				case GraffitiState.CANCEL:
					inGraffitiMode = false;
					ToggleMarker(!ClaimedByPlayableCrew());
					break;
			}
		}

		protected void OnFinish()
		{
			onFinish.Invoke();
		}

		public void ToggleMarker(bool set)
		{
			if (marker != null)
			{
				marker.SetActive(set);
			}
		}

		public void MakeOpen()
		{
			isOpen = true;
			gameObject.SetActive(true);
			WriteToData();
		}

		/// <summary>
		/// Waits for a painting in progress to end, then clears and opens the spot.
		/// </summary>
		public IEnumerator WaitForGraffitiProgressBeforeResettinAndOpening()
		{
			while (inGraffitiMode)
			{
				yield return null;
			}
			ClearPaint();
			MakeOpen();
			SetState(GraffitiState.NONE);
		}

		#endregion
	}
}
