/*
 * Shows an incoming-call screen for a phone contact and animates its pickup panel away. OnAppInit
 * builds one paused sequence that slides the panel right to x 1100, hides it, and resets its
 * position for the next call. SetNPCCalling and ShowPickupScreen look up the contact by index in
 * phoneContacts, and HidePickupScreen is a coroutine that restarts the slide and waits for it to
 * finish.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
	public class AppCall : App
	{
		[SerializeField]
		private float pickupScreenMoveDuration = 0.35f;

		private Sequence pickupAnimation;

		[SerializeField]
		private RectTransform pickupScreen;

		[SerializeField]
		private Image npcImage;

		[SerializeField]
		private Image npcIcon;

		[SerializeField]
		private TextMeshProUGUI npcName;

		[SerializeField]
		private PhoneContacts phoneContacts;

		protected override void OnAppInit()
		{
			pickupAnimation = DOTween.Sequence();
			pickupAnimation.SetAutoKill(autoKillOnCompletion: false);
			pickupAnimation.Pause();
			pickupAnimation.Append(pickupScreen.DOAnchorPosX(1100f, pickupScreenMoveDuration).SetEase(Ease.OutExpo));
			pickupAnimation.AppendCallback(delegate
			{
				pickupScreen.gameObject.SetActive(value: false);
			});
			pickupAnimation.AppendCallback(delegate
			{
				pickupScreen.anchoredPosition = Vector3.zero;
			});
			// The panel starts hidden until ShowPickupScreen opens it.
			if (pickupScreen.gameObject.activeInHierarchy)
			{
				pickupScreen.gameObject.SetActive(value: false);
			}
		}

		protected override void OnAppTerminate()
		{
			base.OnAppTerminate();
			pickupAnimation?.Kill(complete: false);
			pickupScreen = null;
		}

		/// <summary>
		/// Overridden empty, so releasing left does nothing in this app.
		/// </summary>
		public override void OnReleaseLeft()
		{
		}

		/// <summary>
		/// Returns the localized name of the caller for the calling code to display, and sets only
		/// the large image.
		/// </summary>
		public string SetNPCCalling(int characterNameIDOfCaller)
		{
			pickupScreen.gameObject.SetActive(value: false);
			Contact contact = phoneContacts.contacts[characterNameIDOfCaller];
			npcImage.sprite = contact.avatar;
			return Core.Instance.Localizer.GetCharacterName(contact.characterID);
		}

		public void ShowPickupScreen(int characterNameIDOfCaller)
		{
			pickupScreen.gameObject.SetActive(value: true);
			Contact contact = phoneContacts.contacts[characterNameIDOfCaller];
			npcIcon.sprite = contact.avatar;
			npcName.text = Core.Instance.Localizer.GetCharacterName(contact.characterID);
		}

		/// <summary>
		/// Callers can yield on this to wait until the panel has slid away and been reset.
		/// </summary>
		public IEnumerator HidePickupScreen()
		{
			pickupAnimation.Restart(from: true, -1f);
			yield return pickupAnimation.WaitForCompletion();
		}
	}
}
