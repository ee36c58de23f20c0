/*
 * A world pickup that hands its unlockable to Pickup.ApplyPickupType and keeps two persisted
 * flags, picked up and allowed to open, in its stage progress data. On scene init it picks a
 * pickup type from the exact runtime type of the unlockable. For movestyle skins it also clones
 * materials so the model shows the skin texture. Each gameplay update, a hidden collectable that
 * is openable and not yet picked up is shown again, either at once or after half a second followed
 * by its opening sequence. Picking it up hides it, writes both flags back and saves the slot.
 */
using UnityEngine;
using Reptile.Phone;

namespace Reptile
{
    public class Collectable : GameplayEvent
    {
        public override void InitSceneObject()
        {
            base.InitSceneObject();

            InitBasedOnUnlock();
        }

        public override void UpdateGameplayEvent()
        {
            // Only an inactive, unpicked, openable collectable is handled, so once it is shown
            // again this method does nothing.
            if (!pickedUp && !gameObject.activeSelf && canOpen)
            {
                if (openingSequence == null)
                {
                    gameObject.SetActive(true);
                }
                else
                {
                    if (!shownOpening)
                    {
                        // The timer is never reset, and shownOpening stops the sequence from
                        // restarting on later frames.
                        timer += Core.dt;

                        if (timer >= 0.5f)
                        {
                            gameObject.SetActive(true);
                            shownOpening = true;

                            if (openingSequence != null)
                            {
                                StartOpeningSequence();
                            }
                        }
                    }
                }
            }
        }

        public virtual void PickupCollectable(Player byPlayer)
        {
            Core core = Core.Instance;
            Pickup.ApplyPickupType(core.SaveManager, core.AudioManager, core.Platform.User, byPlayer, unlock, this.pickUpType, transform.position);
            // This is set before WriteToData so the saved progress records the pickup. It also
            // stops SetAvailable and UpdateGameplayEvent from showing the object again.
            pickedUp = true;
            gameObject.SetActive(false);
            WriteToData();
        }

        internal override void SetAvailable(bool set)
        {
            //if collectable was picked up before, block it to keep destroyed
            //else we will try to reopen it.
            if (!pickedUp && canOpen)
            {
                base.SetAvailable(set);
            }
        }

        public virtual bool CanBePickedUp() => true;

        public virtual void StartOpeningSequence()
        {
            SequenceHandler.instance.StartEnteringSequence(openingSequence, this);
        }

        public override void SetDefaultData(StageProgress stageProgress)
        {
            // The progress entry is keyed by uid and seeded from the current fields. The object is
            // visible only when it is both unpicked and openable.
            progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.COLLECTABLE_PROGRESS);
            CollectableProgress p = (CollectableProgress)progressableData;
            p.pickedUp = pickedUp;
            p.canOpen = canOpen;

            gameObject.SetActive(!pickedUp && canOpen);
        }

        public override void ReadFromData()
        {
            CollectableProgress p = (CollectableProgress)progressableData;
            pickedUp = p.pickedUp;
            canOpen = p.canOpen;

            gameObject.SetActive(!pickedUp && canOpen);
        }

        public override void WriteToData()
        {
            CollectableProgress p = (CollectableProgress)progressableData;
            p.pickedUp = pickedUp;
            p.canOpen = canOpen;
            // Every write saves the current slot immediately.
            Core.Instance.SaveManager.SaveCurrentSaveSlot();
        }

        public void InitBasedOnUnlock()
        {
            // Set pickup type
            if (this.unlock != null)
            {
                // GetType is compared for an exact match, so a subclass of these types matches no
                // branch and pickUpType keeps its default.
                if(this.unlock.GetType() == typeof(Reptile.Phone.GraffitiAppEntry))
                {
                    this.pickUpType = Pickup.PickUpType.GRAFFITI_UNLOCKABLE;
                }
                else if(this.unlock.GetType() == typeof(MusicTrack))
                {
                    this.pickUpType = Pickup.PickUpType.MUSIC_UNLOCKABLE;
                }
                else if(this.unlock.GetType() == typeof(OutfitUnlockable))
                {
                    this.pickUpType = Pickup.PickUpType.OUTFIT_UNLOCKABLE;
                }
                else if(this.unlock.GetType() == typeof(MoveStyleSkin))
                {
                    this.pickUpType = Pickup.PickUpType.MOVESTYLE_SKIN_UNLOCKABLE;

                    // Load the correct skin texture
                    SetMovestyleSkinTexture(this, this.unlock);
                }
            }
        }

        internal static void SetMovestyleSkinTexture(Component component, AUnlockable unlock)
        {
            MoveStyleSkin skin = unlock as MoveStyleSkin;
            Reptile.MoveStyleCollectableVisuals visuals = component.GetComponentInChildren<Reptile.MoveStyleCollectableVisuals>();
            if (visuals != null)
            {
                MeshRenderer[] renderers = visuals.GetComponentsInChildren<MeshRenderer>();
                if (renderers != null)
                {
                    // At most two distinct source materials get skinned copies, and any further
                    // distinct material keeps its original. For example, if renderer A has [M1,
                    // M2] and renderer B has [M1, M3], A gets [S1, S2] and B gets [S1, M3]. Copies
                    // are shared across renderers by matching against originalMaterials.
                    int maxMaterials = 2;
                    Material[] skinnedMaterials = new Material[maxMaterials];
                    Material[] originalMaterials = new Material[maxMaterials];
                    foreach (Renderer renderer in renderers)
                    {
                        Material[] materials = renderer.sharedMaterials;
                        for (int i = 0; i < materials.Length; i++)
                        {
                            // Slots fill in order, so for each slot a match check runs before a
                            // later empty slot can create a duplicate copy.
                            for (int slot = 0; slot < maxMaterials; slot++)
                            {
                                if (skinnedMaterials[slot] == null)
                                {
                                    originalMaterials[slot] = materials[i];
                                    Material skinned = new Material(materials[i]);
                                    skinned.mainTexture = skin.skinTexture;
                                    skinnedMaterials[slot] = skinned;
                                    materials[i] = skinned;
                                    break;
                                }
                                if (originalMaterials[slot] == materials[i])
                                {
                                    materials[i] = skinnedMaterials[slot];
                                    break;
                                }
                            }
                        }
                        // The edited array must be assigned back, because sharedMaterials returns
                        // a copy of the array.
                        renderer.sharedMaterials = materials;
                    }
                }
            }
        }

        #region Fields
        private Pickup.PickUpType pickUpType;
        private float timer;
        internal bool pickedUp;
        internal bool shownOpening;
        public AUnlockable unlock;
        #endregion
    }
}
