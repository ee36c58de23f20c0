/*
 * Runs a three-lane phone minigame in which the player moves up and down to collect scrolling
 * coins and dodge bombs. OnAppUpdate advances gameTime and calls UpdateGameState, which on each
 * Playing frame recomputes difficulty, moves the player and the moveables, spawns a new one once
 * the newest has scrolled far enough, and checks collisions. SetGameState sets up each state in
 * the flow StartScreen, Playing, Decay after a bomb hit, then GameOver. Bombs and coins are
 * pooled: recycled objects go to backupMoveables and GetMoveable reuses them. The record lives in
 * the current save slot, where -1 means none is set.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
	public class AppBombEater : App
	{
		/// <summary>
		/// Chance that a spawn is a coin; each Playing frame recomputes it from the two ratios
		/// below as difficulty rises.
		/// </summary>
		private float curCoinToBombRatio = 0.9f;

		private float baseCoinToBombRatio = 0.95f;

		private float maxCoinToBombRatio = 0.7f;

		/// <summary>
		/// Seconds of gameTime between increments of gameProgressStep.
		/// </summary>
		private float gameProgressStepInterval = 1f;

		private int highScore = -1;

		/// <summary>
		/// Bombs spawned during an only-bombs phase that are still on screen; while it is
		/// non-empty, onlyBombsActive is true.
		/// </summary>
		private List<Moveables> onlyBombs = new List<Moveables>();

		/// <summary>
		/// Kept in spawn order, so the last entries are the newest spawns.
		/// </summary>
		private List<Moveables> activeMoveables = new List<Moveables>();

		/// <summary>
		/// Inactive pooled objects of either type, waiting for GetMoveable to reuse them.
		/// </summary>
		private List<Moveables> backupMoveables = new List<Moveables>();

		[SerializeField]
		private GameObject startScreen;

		[SerializeField]
		private GameObject gameScreen;

		[SerializeField]
		private GameObject gameoverScreen;

		[SerializeField]
		private RectTransform gameScreenContent;

		[SerializeField]
		private RectTransform playerSpawn;

		[SerializeField]
		private RectTransform bombAndCoinSpawn;

		[SerializeField]
		private GameObject playerObject;

		[SerializeField]
		private GameObject bombSourceObject;

		[SerializeField]
		private GameObject coinSourceObject;

		[SerializeField]
		private GameObject explosionObject;

		[SerializeField]
		private GameObject pickupObject;

		[SerializeField]
		private TextMeshProUGUI currentScoreField;

		[SerializeField]
		private GameObject highScoreLabelPlaying;

		[SerializeField]
		private TextMeshProUGUI highScoreFieldGameOver;

		[SerializeField]
		private TextMeshProUGUI highScoreFieldStartScreen;

		[SerializeField]
		private Image decayBackgroundImage;

		[SerializeField]
		private CanvasGroup boostBackground;

		[SerializeField]
		private CanvasGroup onlyBombsBackground;

		/// <summary>
		/// Both sequences are built once, paused and not auto-killed, so they can be restarted on
		/// every open and close.
		/// </summary>
		private Sequence openAppSequence;

		private Sequence closeAppSequence;

		private int selectedButton;

		private GameState state;

		private float gameTime;

		private float speedFactor = 1f;

		private float lastIncreaseGameProgressStepsTime;

		private int gameProgressStep;

		private int score;

		private RectTransform playerRect;

		private RectTransform bombRect;

		private RectTransform coinRect;

		private RectTransform explosionRect;

		private RectTransform pickupRect;

		private Animator playerAnimator;

		private Animator explosionAnimator;

		private Animator pickupAnimator;

		/// <summary>
		/// Target y of the player's lane; MovePlayer eases the player from playerOldHeight toward
		/// it.
		/// </summary>
		private float playerHeight;

		private bool spawnOnlyBombs;

		private bool spawnCoinRow;

		private bool onlyBombsActive;

		private float lastScore;

		private bool boost;

		private float playerOldHeight;

		/// <summary>
		/// Interpolation factor of the current lane change, reset to 0 on each move.
		/// </summary>
		private float moveProgress;

		private void SetGameReferences()
		{
			playerRect = playerObject.GetComponent<RectTransform>();
			bombRect = bombSourceObject.GetComponent<RectTransform>();
			coinRect = coinSourceObject.GetComponent<RectTransform>();
			explosionRect = explosionObject.GetComponent<RectTransform>();
			explosionAnimator = explosionObject.GetComponent<Animator>();
			pickupRect = pickupObject.GetComponent<RectTransform>();
			pickupAnimator = pickupObject.GetComponent<Animator>();
			playerAnimator = playerObject.GetComponent<Animator>();
		}

		/// <summary>
		/// Components are cached before the first state change so that later state setups can use
		/// them.
		/// </summary>
		protected override void OnAppInit()
		{
			SetGameReferences();
			SetGameState(GameState.StartScreen);
			openAppSequence = DOTween.Sequence();
			openAppSequence.SetAutoKill(autoKillOnCompletion: false);
			openAppSequence.Pause();
			openAppSequence.AppendCallback(delegate
			{
				selectedButton = 0;
				SaveSlotData currentSaveSlot = Core.Instance.SaveManager.CurrentSaveSlot;
			});
			// Grows the app vertically into view over 0.15 seconds.
			openAppSequence.Append(base.transform.DOScaleY(1f, 0.15f));
			closeAppSequence = DOTween.Sequence();
			closeAppSequence.SetAutoKill(autoKillOnCompletion: false);
			closeAppSequence.Pause();
			closeAppSequence.Append(base.transform.DOScaleY(0f, 0.15f));
			// Runs after the shrink finishes, so the phone closes the app only once it is fully
			// collapsed.
			closeAppSequence.AppendCallback(delegate
			{
				MyPhone.CloseCurrentApp();
			});
		}

		/// <summary>
		/// The sequences are not auto-killed, so they are killed here when the app ends.
		/// </summary>
		protected override void OnAppTerminate()
		{
			openAppSequence.Kill(complete: false);
			closeAppSequence.Kill(complete: false);
		}

		/// <summary>
		/// A game left during Decay or GameOver reopens on the start screen; a game left while
		/// Playing carries on.
		/// </summary>
		public override void OnAppEnable()
		{
			openAppSequence.Restart(from: true, -1f);
			if (state == GameState.GameOver || state == GameState.Decay)
			{
				SetGameState(GameState.StartScreen);
			}
		}

		public override void OnAppDisable()
		{
		}

		/// <summary>
		/// Decay has no case, so the game screen stays visible during the death animation. A record
		/// of 90 shows as "000090", and -1 shows as "000000".
		/// </summary>
		private void SetScreen()
		{
			switch (state)
			{
			case GameState.StartScreen:
				highScoreFieldStartScreen.text = ((Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore != -1) ? Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore.ToString().PadLeft(6, '0') : "000000");
				startScreen.SetActive(value: true);
				gameScreen.SetActive(value: false);
				gameoverScreen.SetActive(value: false);
				break;
			case GameState.Playing:
				startScreen.SetActive(value: false);
				gameScreen.SetActive(value: true);
				gameoverScreen.SetActive(value: false);
				break;
			case GameState.GameOver:
				highScoreFieldGameOver.text = ((Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore != -1) ? Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore.ToString().PadLeft(6, '0') : "000000");
				startScreen.SetActive(value: false);
				gameScreen.SetActive(value: false);
				gameoverScreen.SetActive(value: true);
				break;
			}
		}

		/// <summary>
		/// Up is +1 and down is -1 when passed to ButtonUpDown.
		/// </summary>
		public override void OnPressUp()
		{
			if (state == GameState.Playing)
			{
				ButtonUpDown(1);
			}
		}

		public override void OnPressDown()
		{
			if (state == GameState.Playing)
			{
				ButtonUpDown(-1);
			}
		}

		public override void OnPressRight()
		{
			if (state == GameState.GameOver || state == GameState.StartScreen)
			{
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_Confirm, 0f);
				SetGameState(GameState.Playing);
			}
		}

		/// <summary>
		/// The sound plays only on the change into boost, not on each call while held.
		/// </summary>
		public override void OnHoldRight()
		{
			base.OnHoldRight();
			if (state == GameState.Playing)
			{
				if (!boost)
				{
					Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.BombEater_RushModeActivated_Final, 0f);
				}
				boost = true;
			}
		}

		public override void OnReleaseRight()
		{
			base.OnReleaseRight();
			if (state == GameState.Playing)
			{
				boost = false;
			}
		}

		public override void OnReleaseLeft()
		{
			closeAppSequence.Restart(from: true, -1f);
		}

		/// <summary>
		/// Moves one lane of 384 units. Up is allowed only below 280 and down only above -488; from
		/// a height of 0, Up gives 384, and a second Up is refused because 384 is not below 280.
		/// </summary>
		private void ButtonUpDown(int direction = 0)
		{
			if ((playerHeight < 280f && direction > 0) || (playerHeight > -488f && direction < 0))
			{
				playerOldHeight = playerHeight;
				playerHeight += direction * 384;
				if (direction < 0)
				{
					playerAnimator.Play("poloMoveDown", 0, 0f);
				}
				else
				{
					playerAnimator.Play("poloMoveUp", 0, 0f);
				}
				// Restarts the interpolation so MovePlayer eases from playerOldHeight to the new
				// target.
				moveProgress = 0f;
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.BombEater_Movement_Final, 0f);
			}
		}

		/// <summary>
		/// moveProgress grows by 20 times dt times speedFactor, so a lane change takes about 0.05
		/// seconds at speed 1. Lerp clamps at 1, so the y lands exactly on the target and the
		/// movement stops.
		/// </summary>
		private void MovePlayer()
		{
			if (playerRect.anchoredPosition.y != playerHeight)
			{
				moveProgress += (float)Core.dt * 20f * speedFactor;
				playerRect.anchoredPosition = new Vector2(playerRect.anchoredPosition.x, Mathf.Lerp(playerOldHeight, playerHeight, moveProgress));
			}
		}

		/// <summary>
		/// Sets the state first, then runs the one-time setup for it.
		/// </summary>
		private void SetGameState(GameState newState)
		{
			state = newState;
			switch (state)
			{
			case GameState.StartScreen:
				ResetScore();
				SetScreen();
				break;
			case GameState.Playing:
				SetScreen();
				// Decay blinks the player image on and off, so it is turned back on here.
				playerObject.GetComponent<Image>().enabled = true;
				// The sources are templates that are only cloned, and they stay hidden.
				bombSourceObject.SetActive(value: false);
				coinSourceObject.SetActive(value: false);
				playerObject.gameObject.SetActive(value: true);
				ClearBombsAndCoins();
				gameTime = 0f;
				gameProgressStep = 0;
				lastIncreaseGameProgressStepsTime = 0f;
				explosionObject.SetActive(value: false);
				pickupObject.SetActive(value: false);
				highScoreLabelPlaying.SetActive(value: false);
				playerRect.anchoredPosition = playerSpawn.anchoredPosition;
				playerHeight = playerRect.anchoredPosition.y;
				playerAnimator.Play("poloIdle", 0, 0f);
				spawnOnlyBombs = (spawnCoinRow = (onlyBombsActive = false));
				boostBackground.alpha = 0f;
				onlyBombsBackground.alpha = 0f;
				// The decay overlay starts as fully transparent red.
				decayBackgroundImage.color = new Vector4(1f, 0f, 0f, 0f);
				break;
			// The record is saved at the moment of death. gameTime is reset so the two-second
			// decay timer starts from zero.
			case GameState.Decay:
				UpdateHighScore();
				boost = false;
				onlyBombsActive = false;
				gameTime = 0f;
				explosionObject.SetActive(value: true);
				playerAnimator.Play("poloDie", 0, 0f);
				boostBackground.alpha = 0f;
				onlyBombsBackground.alpha = 0f;
				break;
			case GameState.GameOver:
				ResetScore();
				ClearBombsAndCoins();
				SetScreen();
				break;
			}
		}

		/// <summary>
		/// gameTime builds up in every state; states that use it reset it when they begin.
		/// </summary>
		public override void OnAppUpdate()
		{
			base.OnAppUpdate();
			gameTime += (float)Core.dt;
			UpdateGameState();
		}

		private void UpdateGameState()
		{
			switch (state)
			{
			case GameState.StartScreen:
			case GameState.GameOver:
				break;
			case GameState.Playing:
			{
				// The label shows once the score reaches an existing record, and is not shown when
				// no record exists.
				if (score >= Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore && Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore != -1 && !highScoreLabelPlaying.activeSelf)
				{
					highScoreLabelPlaying.SetActive(value: true);
				}
				// At step 25 the factor is 0.5, giving 0.825; from step 50 on the ratio stays at
				// 0.7.
				curCoinToBombRatio = Mathf.Lerp(baseCoinToBombRatio, maxCoinToBombRatio, Mathf.Clamp((float)gameProgressStep / 50f, 0f, 1f));
				currentScoreField.text = score.ToString().PadLeft(6, '0');
				// Special stages are updated before the speed, because UpdateSpeedFactor reads
				// onlyBombsActive.
				UpdateSpecialStages();
				UpdateSpeedFactor();
				MovePlayer();
				MoveBombsAndCoins();
				playerAnimator.SetFloat("speed", speedFactor);
				// Starting at -1000 means that with nothing on screen, a spawn happens as soon as
				// bombRect's x is above -488.
				float lastBombX = -1000f;
				float lastCoinX = -1000f;
				bool foundBomb = false;
				bool foundCoin = false;
				for (int moveableIndex = activeMoveables.Count - 1; moveableIndex > -1; moveableIndex--)
				{
					if (!foundBomb && activeMoveables[moveableIndex].type == MoveableType.Bomb)
					{
						lastBombX = activeMoveables[moveableIndex].tf.anchoredPosition.x;
						foundBomb = true;
					}
					if (!foundCoin && activeMoveables[moveableIndex].type == MoveableType.Coin)
					{
						// During a coin row the newest coin counts as 384 units further left, so
						// the next spawn comes 384 units sooner and the coins bunch into a row.
						lastCoinX = activeMoveables[moveableIndex].tf.anchoredPosition.x - (spawnCoinRow ? 384 : 0);
						foundCoin = true;
					}
				}
				if (bombRect.anchoredPosition.x - Mathf.Max(lastBombX, lastCoinX) > 512f)
				{
					SpawnBombAndCoins();
				}
				CheckCollisions();
				// The step rises each time a full interval of gameTime has passed since the last
				// increase.
				if (gameTime > lastIncreaseGameProgressStepsTime + gameProgressStepInterval)
				{
					IncreaseSteps();
				}
				// The only-bombs overlay fades at 2 alpha per second, and the boost overlay at 1
				// per second.
				onlyBombsBackground.alpha += (onlyBombsActive ? ((float)Core.dt * 2f) : ((float)(-Core.dt) * 2f));
				boostBackground.alpha += (boost ? ((float)Core.dt) : ((float)(-Core.dt)));
				break;
			}
			case GameState.Decay:
				// Shifts from red to black over two seconds while the player blinks, switching
				// every 0.125 seconds, then moves to GameOver.
				decayBackgroundImage.color = Color.Lerp(Color.red, Color.black, gameTime / 2f);
				playerObject.GetComponent<Image>().enabled = gameTime % 0.25f > 0.125f;
				if (gameTime > 2f)
				{
					SetGameState(GameState.GameOver);
				}
				break;
			}
		}

		/// <summary>
		/// Coin chance is 0 in an only-bombs phase, 1 in a coin row, and otherwise
		/// curCoinToBombRatio. Lanes sit 0, 384 or 768 below bombRect, and coin rows always use the
		/// middle one.
		/// </summary>
		private void SpawnBombAndCoins()
		{
			bool spawnCoin = Random.value < (spawnOnlyBombs ? 0f : (spawnCoinRow ? 1f : curCoinToBombRatio));
			int laneOffset = ((!spawnCoinRow) ? Random.Range(0, 3) : 1) * 384;
			float y = bombRect.anchoredPosition.y - (float)laneOffset;
			Moveables moveable = GetMoveable(spawnCoin ? MoveableType.Coin : MoveableType.Bomb);
			moveable.tf.anchoredPosition = new Vector2(coinRect.anchoredPosition.x, y);
			activeMoveables.Add(moveable);
			if (moveable.type == MoveableType.Bomb && spawnOnlyBombs)
			{
				onlyBombs.Add(moveable);
			}
		}

		/// <summary>
		/// Reuses the newest pooled object of the matching type; if there is none, it clones the
		/// hidden template under gameScreenContent and activates the clone.
		/// </summary>
		private Moveables GetMoveable(MoveableType type)
		{
			if (backupMoveables.Count > 0)
			{
				for (int backupIndex = backupMoveables.Count - 1; backupIndex > -1; backupIndex--)
				{
					if (backupMoveables[backupIndex].type == type)
					{
						Moveables result = backupMoveables[backupIndex];
						result.obj.SetActive(value: true);
						backupMoveables.Remove(result);
						return result;
					}
				}
			}
			Moveables moveables = new Moveables();
			moveables.obj = Object.Instantiate(type == MoveableType.Coin ? coinSourceObject : bombSourceObject, gameScreenContent, worldPositionStays: false);
			moveables.obj.SetActive(value: true);
			moveables.tf = moveables.obj.GetComponent<RectTransform>();
			moveables.anim = moveables.obj.GetComponent<Animator>();
			moveables.type = type;
			return moveables;
		}

		/// <summary>
		/// Scrolls left at 512 units per second times speedFactor. It loops backward so that
		/// SendToBackup's removal does not skip entries; anything past x -640 is recycled.
		/// </summary>
		private void MoveBombsAndCoins()
		{
			float moveDistance = 512f * (float)Core.dt * speedFactor;
			if (activeMoveables.Count > 0)
			{
				for (int moveableIndex = activeMoveables.Count - 1; moveableIndex > -1; moveableIndex--)
				{
					activeMoveables[moveableIndex].tf.anchoredPosition -= new Vector2(moveDistance, 0f);
					if (activeMoveables[moveableIndex].tf.anchoredPosition.x < -640f)
					{
						SendToBackup(activeMoveables[moveableIndex]);
					}
				}
			}
		}

		/// <summary>
		/// Taking a bomb out of onlyBombs means an only-bombs phase ends once all its bombs have
		/// scrolled off or been hit.
		/// </summary>
		private void SendToBackup(Moveables moveable)
		{
			backupMoveables.Add(moveable);
			if (moveable.type == MoveableType.Bomb)
			{
				onlyBombs.Remove(moveable);
			}
			moveable.obj.SetActive(value: false);
			activeMoveables.Remove(moveable);
		}

		/// <summary>
		/// A moveable within 128 units of the player counts as a hit. A bomb starts Decay, a coin
		/// scores, and either one is recycled.
		/// </summary>
		private void CheckCollisions()
		{
			for (int i = 0; i < activeMoveables.Count; i++)
			{
				if (!(Vector2.Distance(activeMoveables[i].tf.anchoredPosition, playerRect.anchoredPosition) < 128f))
				{
					continue;
				}
				if (activeMoveables[i].type == MoveableType.Bomb)
				{
					explosionRect.anchoredPosition = activeMoveables[i].tf.anchoredPosition;
					explosionAnimator.Play("explosion", 0, 0f);
					Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.BombEater_GameOver_Final, 0f);
					SetGameState(GameState.Decay);
				}
				if (activeMoveables[i].type == MoveableType.Coin)
				{
					pickupRect.anchoredPosition = activeMoveables[i].tf.anchoredPosition;
					pickupObject.SetActive(value: true);
					ScoreCoin();
					pickupAnimator.Play("pickup", 0, 0f);
					Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.BombEater_CoinSFX_Final, 0f);
				}
				SendToBackup(activeMoveables[i]);
			}
		}

		/// <summary>
		/// Iterates backward because SendToBackup removes from activeMoveables.
		/// </summary>
		private void ClearBombsAndCoins()
		{
			for (int moveableIndex = activeMoveables.Count - 1; moveableIndex > -1; moveableIndex--)
			{
				SendToBackup(activeMoveables[moveableIndex]);
			}
			onlyBombs.Clear();
		}

		private void ScoreCoin()
		{
			score += 10;
		}

		private void ResetScore()
		{
			score = 0;
		}

		/// <summary>
		/// Records the time so that the next step waits another full interval.
		/// </summary>
		private void IncreaseSteps()
		{
			gameProgressStep++;
			lastIncreaseGameProgressStepsTime = gameTime;
		}

		/// <summary>
		/// At step 100, Lerp gives 3, or 3.5 with the 1.25 only-bombs factor; boost then triples
		/// it. Lerp clamps, so the base tops out at 5.
		/// </summary>
		private void UpdateSpeedFactor()
		{
			speedFactor = Mathf.Lerp(1f, 5f, (float)gameProgressStep / 200f * (onlyBombsActive ? 1.25f : 1f)) * (boost ? 3f : 1f);
		}

		/// <summary>
		/// Steps with a remainder of 6 or 7 after dividing by 8 are only-bombs steps past step 25,
		/// for example 30 and 31. Step 0 and multiples of 8 past 25, such as 32, spawn coin rows.
		/// The alarm plays only when tracked bombs first appear.
		/// </summary>
		private void UpdateSpecialStages()
		{
			spawnOnlyBombs = gameProgressStep % 8 >= 6 && gameProgressStep > 25;
			spawnCoinRow = gameProgressStep % 8 == 0 && (gameProgressStep == 0 || gameProgressStep > 25);
			bool wasOnlyBombsActive = onlyBombsActive;
			onlyBombsActive = onlyBombs.Count > 0;
			if (onlyBombsActive && onlyBombsActive != wasOnlyBombsActive)
			{
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.BombEater_Alarm_Final, 0f);
			}
		}

		/// <summary>
		/// A stored -1 is beaten by any score of 0 or more; the slot is saved only when the record
		/// changes.
		/// </summary>
		private void UpdateHighScore()
		{
			if (score > Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore)
			{
				Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore = score;
				Core.Instance.SaveManager.SaveCurrentSaveSlot();
			}
		}

		/// <summary>
		/// Pool entry for one spawned bomb or coin, pairing the clone with its cached components
		/// and type.
		/// </summary>
		private class Moveables
		{
			public RectTransform tf;

			public GameObject obj;

			public Animator anim;

			public MoveableType type;
		}

		private enum GameState
		{
			StartScreen = 0,
			Playing = 1,
			Decay = 2,
			GameOver = 3
		}

		private enum MoveableType
		{
			Bomb = 0,
			Coin = 1
		}
	}
}
