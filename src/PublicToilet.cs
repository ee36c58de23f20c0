/*
 * Drives a toilet's door animation and its green and red lights, and starts an entering sequence
 * when the toilet is used. Each toilet subscribes to the static UpdateToilets event during
 * scene-object init, so one broadcast opens or closes every subscribed door without sound. CanSwap
 * reports whether this door is open. Menu visuals hide the door, and on leaving the menu they show
 * it again and reopen it with a sound.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	public class PublicToilet : MonoBehaviour, IInitializableSceneObject
	{
		public bool CanSwap
		{
			get
			{
				return doorOpen;
			}
		}

		public void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			sceneObjectsRegister.RegisterSceneObject(this);
		}

		public void Awake()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister += new SceneObjectsRegister.OnRegisterToWorldHandlerDelegate(OnRegisterToSceneObjectsRegister);
		}

		private void OnDestroy()
		{
			PublicToilet.UpdateToilets -= new Action<bool>(CheckToiletUsed);
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= new SceneObjectsRegister.OnRegisterToWorldHandlerDelegate(OnRegisterToSceneObjectsRegister);
		}

		public void InitSceneObject()
		{
			// The door starts open and silent, then the toilet subscribes so later broadcasts
			// reach it; OnDestroy removes the subscription.
			OpenDoor(false);
			PublicToilet.UpdateToilets += new Action<bool>(CheckToiletUsed);
		}

		public void DoSequence()
		{
			SequenceHandler.instance.StartEnteringSequence(sequence, null, true, true, true, true, true, null, false, false, null, false);
			// Opens every subscribed toilet, this one included; the following lines then close
			// only this door, with its lights left as the open call set them.
			PublicToilet.UpdateToilets(true);
			doorAnimator.Play("PublicToiletDoorClose");
			Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.ToiletDoorClose, 0f);
			doorOpen = false;
		}

		public void StartMenuVisuals()
		{
			doorAnimator.gameObject.SetActive(false);
		}

		public void EndMenuVisuals()
		{
			doorAnimator.gameObject.SetActive(true);
			OpenDoor(false);
			Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.ToiletDoorOpen, 0f);
		}

		private void CloseDoor(bool playSound)
		{
			if (playSound)
			{
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.ToiletDoorClose, 0f);
			}
			doorAnimator.Play("PublicToiletDoorClose");
			greenLight.SetActive(false);
			redLight.SetActive(true);
			doorOpen = false;
		}

		private void OpenDoor(bool playSound)
		{
			if (playSound)
			{
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.EnvironmentSfx, AudioClipID.ToiletDoorOpen, 0f);
			}
			greenLight.SetActive(true);
			redLight.SetActive(false);
			doorAnimator.Play("PublicToiletDoorOpen");
			doorOpen = true;
		}

		public static void CloseAllToilets()
		{
			// Skips raising the event when no toilet has subscribed.
			if (PublicToilet.UpdateToilets != null)
			{
				PublicToilet.UpdateToilets(false);
			}
		}

		public static void OpenAllToilets()
		{
			if (PublicToilet.UpdateToilets != null)
			{
				PublicToilet.UpdateToilets(true);
			}
		}

		private void CheckToiletUsed(bool open)
		{
			// Broadcast changes move the door without sound, unlike DoSequence and EndMenuVisuals,
			// which play door sounds.
			if (open)
			{
				OpenDoor(false);
				return;
			}
			CloseDoor(false);
		}

		[SerializeField]
		private PlayableDirector sequence;

		[SerializeField]
		private Transform exit;

		[SerializeField]
		private Animator doorAnimator;

		[SerializeField]
		private GameObject greenLight;

		[SerializeField]
		private GameObject redLight;

		/// <summary>
		/// Starts true, so CanSwap holds before InitSceneObject runs, and InitSceneObject then
		/// opens the door as well.
		/// </summary>
		private bool doorOpen = true;

		public static event Action<bool> UpdateToilets;
	}
}
