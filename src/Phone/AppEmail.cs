/*
 * Runs the phone's email app, which moves between a scrolling card list and an opened message.
 * RefreshList builds m_Emails from the unlocked email unlockables, ordered by the save slot's
 * email index table, newest first. Opening an email animates the cards apart around the message
 * panel and records their old positions in m_OldButtonPositions; OpenListView and OpenContent use
 * those positions to put the cards back. Input is turned off while these tweens run, and m_State
 * decides what the up, down, right and left buttons do.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Reptile.Phone
{
	public class AppEmail : App
	{
		// All States of Display
		private enum States
		{
			Closed,
			ListView,
			EmailView,
		}

		/// <summary>
		/// Set to Closed on disable. On re-enable it becomes EmailView if the message panel is
		/// still active, otherwise ListView.
		/// </summary>
		States m_State;

		/// <summary>
		/// Vertical gap left between the selected card and the cards below it, where the message
		/// panel is shown.
		/// </summary>
		public const float EMAIL_MAX_HEIGHT = 1400f;

		[Header("Layout")]
		[SerializeField]
		private float m_CardOpenY;

		[Header("Components")]
		[SerializeField]
		private EmailScrollView m_CardsScroll;

		[Space(2f)]
		[SerializeField]
		private EmailMessagePanel messagePanel;

		[SerializeField]
		private PhoneContacts phoneContacts;

		private List<EmailMessage> m_Emails;

		private int previousEmailCount;
		/// <summary>
		/// A single press moves once and sets this 0.4s below zero. Holding then adds frame time
		/// and moves again each time it reaches 0.1, so with the reset on release the first repeat
		/// comes after about 0.5s and later ones every 0.1s.
		/// </summary>
		private float continuousScrollTimer = 0f;
		private const float initialScrollInterval = 0.4f;
		private const float continuousScrollInterval = 0.1f;

		protected override void OnAppInit()
		{
			m_State = States.ListView;

			m_CardsScroll.InitalizeScrollView();
			// One saved position is kept per scroll button, so this array must match the button
			// count.
			m_OldButtonPositions = new Vector2[m_CardsScroll.GetButtons().Length];

			EmailCard.PhoneContacts = phoneContacts;

			messagePanel.HidePanel();
			RefreshList();
		}

		public override void OnAppRefresh()
		{
			RefreshList();
		}

		protected override void OnAppTerminate()
		{
			base.OnAppTerminate();
			EmailCard.PhoneContacts = null;
		}

		public override void OnAppEnable()
		{
			base.OnAppEnable();

			RefreshList();

			if (m_State == States.Closed)
			{
				if (messagePanel.gameObject.activeInHierarchy)
				{
					m_State = States.EmailView;
					return;
				}

				m_State = States.ListView;
			}
		}

		public override void OnAppDisable()
		{
			base.OnAppDisable();
			m_State = States.Closed;
		}

		public override void OnPressUp()
		{
			switch (m_State)
			{
				case States.ListView:
					m_CardsScroll.Move(PhoneScroll.ScrollDirection.Previous, m_AudioManager);
					continuousScrollTimer -= initialScrollInterval;
					return;
				case States.EmailView:
					messagePanel.PageUp();
					return;
			}
		}

		public override void OnPressDown()
		{
			switch (m_State)
			{
				case States.ListView:
					m_CardsScroll.Move(PhoneScroll.ScrollDirection.Next, m_AudioManager);
					continuousScrollTimer -= initialScrollInterval;
					return;
				case States.EmailView:
					messagePanel.PageDown();
					return;
			}
		}

		public override void OnPressRight()
		{
			m_CardsScroll.HoldAnimationSelectedButton();
		}

		public override void OnHoldUp()
		{
			if (m_State == States.ListView)
			{
				continuousScrollTimer += Core.dt;
				if (continuousScrollTimer >= continuousScrollInterval)
				{
					continuousScrollTimer = 0f;
					m_CardsScroll.Move(PhoneScroll.ScrollDirection.Previous, m_AudioManager);
				}
			}
		}

		public override void OnHoldDown()
		{
			if (m_State == States.ListView)
			{
				continuousScrollTimer += Core.dt;
				if (continuousScrollTimer >= continuousScrollInterval)
				{
					continuousScrollTimer = 0f;
					m_CardsScroll.Move(PhoneScroll.ScrollDirection.Next, m_AudioManager);
				}
			}
		}

		public override void OnReleaseUp()
		{
			continuousScrollTimer = 0f;
		}

		public override void OnReleaseDown()
		{
			continuousScrollTimer = 0f;
		}

		public override void OnReleaseRight()
		{
			switch (m_State)
			{
				case States.ListView:
					OpenSelectedEmail();
					break;
				case States.EmailView:
					OpenListView();
					break;
			}

			m_CardsScroll.ActivateAnimationSelectedButton();
		}

		public override void OnReleaseLeft()
		{
			switch (m_State)
			{
				case States.ListView:
					MyPhone.CloseCurrentApp();
					return;
				case States.EmailView:
					OpenListView();
					m_CardsScroll.ActivateAnimationSelectedButton();
					return;
			}
		}

		private void RefreshList()
		{
			// The table maps each email Uid to the order in which it was first seen as unlocked.
			// It is stored in the save slot and grows here.
			Dictionary<string, int> indexTable = Core.Instance.SaveManager.CurrentSaveSlot.emailIndexTable;
			m_Emails = new List<EmailMessage>(indexTable.Count);

			for (int i = 0; i < indexTable.Count; i++)
			{
				// Pre-sizes the list with nulls so that each known email can be written straight
				// into its saved slot. Slots whose email is not found unlocked stay null.
				m_Emails.Add(null);
			}

			for (int i = 0; i < Unlockables.Length; i++)
			{
				EmailMessage email = Unlockables[i] as EmailMessage;

				if (Core.Instance.Platform.User.GetUnlockableSaveDataFor(email).IsUnlocked)
				{
					if (!indexTable.ContainsKey(email.Uid))
					{
						// A newly unlocked email takes the next index, which equals the list's
						// current length, so Add puts it exactly at that index.
						indexTable.Add(email.Uid, indexTable.Count);
						m_Emails.Add(email);
					}
					else
					{
						int saveIndex = indexTable[email.Uid];
						m_Emails[saveIndex] = email;
					}
				}
			}
			// Reversing puts the most recently unlocked email first.
			m_Emails.Reverse();

			// The first non-empty fill uses SetListContent; later refreshes use UpdateListContent.
			if (previousEmailCount == 0)
			{
				m_CardsScroll.SetListContent(m_Emails.Count);
			}
			else
			{
				m_CardsScroll.UpdateListContent(m_Emails.Count);
			}

			previousEmailCount = m_Emails.Count;
		}

		public override void OpenContent(AUnlockable unlockable, bool appAlreadyOpen)
		{
			if (unlockable != null)
			{
				if (appAlreadyOpen)
				{
					RefreshList();

					if (m_State == States.EmailView)
					{
						// While an email is open the cards sit at their spread-out positions, so
						// they are restored to the saved list layout before the list is searched.
						PhoneScrollButton[] buttons = m_CardsScroll.GetButtons();
						for (int i = 0; i < buttons.Length; i++)
						{
							(buttons[i] as EmailCard).RectTransform().anchoredPosition = m_OldButtonPositions[i];
						}
					}
				}

				PhoneScrollButton[] bs = m_CardsScroll.GetButtons();
				int numberOfButtons = bs.Length;

				int index = -1;

				for (int i = 0; i < numberOfButtons; i++)
				{
					EmailCard e = bs[i] as EmailCard;
					if (e.AssignedContent != null)
						if (e.AssignedContent.Uid == unlockable.Uid)
						{
							// Button indices include the scroll's overflow buttons, so these are
							// subtracted to give the list position the selector uses.
							index = i - m_CardsScroll.GetOverflowButtonAmount();
							break;
						}
				}

				if (index >= 0)
				{
					int currentPosition = m_CardsScroll.GetSelectorPos();
					int distance = index - currentPosition;

					// The sign of the distance is cast to the scroll direction, and the selector
					// then steps once per position. For example, a target of 5 with the selector
					// at 2 makes three moves.
					PhoneScroll.ScrollDirection direction = (PhoneScroll.ScrollDirection)Mathf.Sign(distance);

					for (int i = 0; i < Mathf.Abs(distance); i++)
					{
						m_CardsScroll.Move(direction, m_AudioManager);
					}

					OpenSelectedEmail();
				}
			}
		}

		private Vector2[] m_OldButtonPositions;

		private void OpenSelectedEmail()
		{
			// With no emails there is no selected card to open.
			if (m_Emails.Count == 0) return;

			(m_CardsScroll.SelectedButtton as PhoneScrollUnlockableButton).SetUnread(false);

			int selected = m_CardsScroll.GetSelectorPos();
			Sequence cardsSequence = DOTween.Sequence();

			// Input stays off until OnComplete turns it back on, so presses during the spread
			// animation are ignored.
			cardsSequence.AppendCallback(() => HandleInput = false);
			PhoneScrollButton[] buttons = m_CardsScroll.GetButtons();

			//Dim unselected
			for (int i = 0; i < buttons.Length; i++)
			{
				PhoneScrollButton button = buttons[i];

				if (button != m_CardsScroll.SelectedButtton)
				{
					cardsSequence.AppendCallback(() =>
					{
						(button as EmailCard).SetDimOpacity(0.7f, 0.15f);
					});
				}
			}

			//Move
			for (int i = 0; i < m_CardsScroll.GetButtons().Length; i++)
			{
				int sortedIndex = i - m_CardsScroll.GetOverflowButtonAmount();
				PhoneScrollButton temp = m_CardsScroll.GetButtonByAbsoluteIndex(i);

				// Saved before moving, so OpenListView and OpenContent can return each card to its
				// list position.
				m_OldButtonPositions[i] = temp.RectTransform().anchoredPosition;

				if (sortedIndex <= selected)
				{
					// The selected card goes to m_CardOpenY, and cards above it stack upward by
					// one card height plus spacing each. Joined tweens run at the same time.
					cardsSequence.Join(
						temp.RectTransform().DOAnchorPosY(m_CardOpenY - (sortedIndex - selected) * (temp.RectTransform().sizeDelta.y + m_CardsScroll.BUTTON_SPACING), 0.15f)
						).SetEase(Ease.InOutCubic);
				}

				if (sortedIndex > selected)
				{
					// Cards below the selected one start one card step below a gap of
					// EMAIL_MAX_HEIGHT. With openY 0, height 200 and spacing 20, the next card
					// goes to -1620 and the one after to -1840.
					float topOfLowerCards = m_CardOpenY - EMAIL_MAX_HEIGHT - temp.RectTransform().sizeDelta.y - m_CardsScroll.BUTTON_SPACING;
					int tempSortingIndex = sortedIndex - selected - 1;
					cardsSequence.Join(
						temp.RectTransform().DOAnchorPosY(topOfLowerCards - tempSortingIndex * (temp.RectTransform().sizeDelta.y + m_CardsScroll.BUTTON_SPACING), 0.15f)
						)
						.SetEase(Ease.Linear);
				}
			}

			messagePanel.ShowPanel((m_CardsScroll.SelectedButtton as EmailCard).AssignedContent as EmailMessage);
			cardsSequence.OnComplete(() => HandleInput = true);

			m_State = States.EmailView;
		}

		private void OpenListView()
		{
			Sequence closeSequence = DOTween.Sequence();

			closeSequence.AppendCallback(() => HandleInput = false);
			closeSequence.AppendCallback(() => messagePanel.HidePanel());
			// Reuses the 0.1s scroll interval as the pause after hiding the panel, before the
			// cards move back.
			closeSequence.AppendInterval(continuousScrollInterval);

			PhoneScrollButton[] buttons = m_CardsScroll.GetButtons();
			for (int i = 0; i < buttons.Length; i++)
			{
				EmailCard emailCard = buttons[i] as EmailCard;

				closeSequence.AppendCallback(() => emailCard.SetDimOpacity(0f, 0.15f));

				// The first card's tween is appended and the rest are joined to it, so all cards
				// slide back together.
				if (i == 0)
				{
					closeSequence.Append(
						emailCard.RectTransform().DOAnchorPosY(m_OldButtonPositions[i].y, 0.15f)
						)
						.SetEase(Ease.Linear);
				}
				else
				{
					closeSequence.Join(
						emailCard.RectTransform().DOAnchorPosY(m_OldButtonPositions[i].y, 0.15f)
						)
						.SetEase(Ease.Linear);
				}
			}

			closeSequence.OnComplete(() => HandleInput = true);
			m_State = States.ListView;

		}

		public void PushNotification(EmailMessage email)
		{
			// The notification shows the localized name of the email's sender.
			MyPhone.PushNotification(this, Core.Instance.Localizer.GetCharacterName(email.characterNameIDOfSender), email);
		}

		public List<EmailMessage> Emails => m_Emails;
	}
}
