/*
 * Each pickup registers itself with a SceneObjectsRegister when that register raises its static
 * event. From then on, UpdatePickup and PickupPickup drive it. PickupPickup shows the effect and
 * applies it through the static ApplyPickupType, which needs no Pickup instance, then hides
 * pickupObject and restarts timer. While the object is hidden, UpdatePickup counts time toward
 * respawnTime and shows it again.
 */
using Reptile.Phone;
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Something the player collects by touching it: a booster, REP, or an unlockable item. A
	/// placed booster comes back respawnTime seconds after it was taken.
	/// </summary>
	public class Pickup : MonoBehaviour
	{
		/// <summary>
		/// The three boosters come first, in the order the booster stats count them.
		/// </summary>
		public enum PickUpType
		{
			BOOST_CHARGE,
			HEALTH,
			COMBO_TIME,
			REP,
			FORTUNE_BOOST,
			GRAFFITI_UNLOCKABLE,
			MUSIC_UNLOCKABLE,
			OUTFIT_UNLOCKABLE,
			MOVESTYLE_SKIN_UNLOCKABLE
		}

		/// <summary>
		/// Boost one booster pickup gives.
		/// </summary>
		public static float boostChargeValue = 20f;

		public PickUpType pickupType;
		public AUnlockable unlock;
		public GameObject pickupObject;
		/// <summary>
		/// UpdatePickup checks no type, so any hidden pickup of any kind reappears after this many
		/// seconds.
		/// </summary>
		public float respawnTime = 30f;

		protected Player player;
		protected SceneObjectsRegister sceneObjectsRegister;
		/// <summary>
		/// Seconds hidden; it goes back to 0 only on pickup, not on reappearing.
		/// </summary>
		protected float timer;

		public virtual void Awake()
		{
			// Subscribed here and removed in OnDestroy, so the static event never calls a
			// destroyed pickup.
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
			if (pickupObject == null)
			{
				pickupObject = gameObject;
			}
		}

		public virtual void OnDestroy()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
		}

		protected void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			this.sceneObjectsRegister = sceneObjectsRegister;
			sceneObjectsRegister.RegisterPickup(this);
		}

		public virtual void UpdatePickup()
		{
			// Time passes only while hidden. With respawnTime 30 and Core.dt 0.02, the pickup
			// returns on the 1500th update.
			if (!pickupObject.activeSelf)
			{
				timer += Core.dt;
				if (timer >= respawnTime)
				{
					pickupObject.SetActive(true);
				}
			}
		}

		public virtual bool CanBePickedUpBy(Player p)
		{
			// A hidden pickup cannot be taken again.
			return pickupObject.activeSelf;
		}

		public virtual void PickupPickup(Player p)
		{
			PickedUpVisualization(p);
			ApplyPickup(p);
			pickupObject.SetActive(false);
			timer = 0f;
		}

		protected void PickedUpVisualization(Player p)
		{
			p.PickupVisualization(transform.position, pickupType);
		}

		protected void ApplyPickup(Player p)
		{
			// Relies on the enum order: only BOOST_CHARGE, HEALTH and COMBO_TIME are counted as
			// boosters.
			if (pickupType <= PickUpType.COMBO_TIME)
			{
				Core.Instance.SaveManager.PlayerStats.boosterStats.Notify(BoosterEvent.BOOSTERS_PICKEDUP, this);
			}
			Core core = Core.Instance;
			ApplyPickupType(core.SaveManager, core.AudioManager, core.Platform.User, p, unlock, pickupType, transform.position);
		}

		/// <summary>
		/// Gives the player what the pickup holds. An unlockable is unlocked in the save and
		/// announced once; taking it again changes nothing.
		/// </summary>
		public static void ApplyPickupType(SaveManager saveManager, AudioManager audioManager, AUser user, Player player, AUnlockable unlock, PickUpType pickupType, Vector3 position)
		{
			switch (pickupType)
			{
				case PickUpType.BOOST_CHARGE:
					player.AddBoostCharge(boostChargeValue);
					audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.pickupCharge);
					return;
				case PickUpType.HEALTH:
					player.ChangeHP(-player.maxHP);
					audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.pickupCharge);
					return;
				case PickUpType.COMBO_TIME:
					player.RefillComboTimeOut();
					audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.pickupCharge);
					return;
				case PickUpType.REP:
					saveManager.CurrentSaveSlot.GetCurrentStageProgress().AddRep(1);
					player.ShowAddRep(1);
					audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.repPickup);
					return;
				case PickUpType.FORTUNE_BOOST:
					// Gives the same boost as BOOST_CHARGE, but plays no sound and, being after
					// COMBO_TIME, is not counted in booster stats.
					player.AddBoostCharge(boostChargeValue);
					return;
			}
			// Only the unlockable types reach this point. unlock must be of the matching class, or
			// the casts below throw InvalidCastException.
			UnlockableSaveData saveData = user.GetUnlockableSaveDataFor(unlock);
			if (saveData.IsUnlocked)
			{
				return;
			}
			saveData.IsUnlocked = true;
			// The unlock is saved before the notification is shown.
			saveManager.SaveCurrentSaveSlot();
			audioManager.PlaySfxGameplay(SfxCollectionID.MenuSfx, AudioClipID.unlockNotification);
			switch (pickupType)
			{
				case PickUpType.GRAFFITI_UNLOCKABLE:
					player.phone.GetAppInstance<AppGraffiti>().PushNotification(((GraffitiAppEntry)unlock).Title, unlock);
					break;
				case PickUpType.MUSIC_UNLOCKABLE:
					player.phone.GetAppInstance<AppMusicPlayer>().PushNotification(((MusicTrack)unlock).Title, unlock);
					break;
				case PickUpType.OUTFIT_UNLOCKABLE:
					// These two cases use Core.Instance directly, not the managers passed in.
					Core.Instance.UIManager.ShowNotification("NOTIFICATION_OUTFIT", Core.Instance.Localizer.GetSkinText(((OutfitUnlockable)unlock).outfitName));
					break;
				case PickUpType.MOVESTYLE_SKIN_UNLOCKABLE:
					Core.Instance.UIManager.ShowNotification("NOTIFICATION_SKIN", Core.Instance.Localizer.GetSkinText(((MoveStyleSkin)unlock).Title));
					break;
			}
		}
	}
}
