/*
 * Runs a timed score challenge in which the player's live score, plus any AI teammates' simulated
 * score, must beat either a fixed target or a rising simulated opponent score. InitSceneObject
 * caches whether contestants exist, and every contestant method relies on that flag.
 * StartMainEvent resets the scores and seeds the AI timers. UpdateMainEvent then counts down the
 * clock each frame, rebuilds ScoreGot, advances the AI scores, refreshes the UI and picks success
 * or failure. EnterEncounterState shows or hides the UI and triggers, spawns contestants on INTRO
 * and releases them on MAIN_EVENT; contestants are destroyed on CLOSED and before each activation.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Reptile;
using UnityEngine;

namespace Reptile;

public class ScoreEncounter : Encounter
{
    /// <summary>
    /// Seconds between simulated AI score ticks. Being NonSerialized, it stays 0.6 whatever the
    /// inspector holds.
    /// </summary>
    [NonSerialized]
    private float AIScoreIncreaseInterval = 0.6f;

    public float timeLimit = 40f;

    public int targetScore = 10000;

    public string scoreName = "Bomb Rush Crew";

    public string targetScoreName = "Opponent";

    /// <summary>
    /// Share of the opponent per-tick gain given to teammates; 0 also turns off the teammates'
    /// random jitter.
    /// </summary>
    public float teammateScoreFactor = 0.33f;

    private float timeLimitTimer;

    private bool hasOpponents;

    private float AITeammatesScoreTimer;

    private float AIOpponentsScoreTimer;

    private float AITeammatesScoreIncrease;

    private float AIOpponentScoreIncrease;

    /// <summary>
    /// Running total of simulated teammate points, added onto ScoreGot every frame.
    /// </summary>
    private int teammatesScore;

    /// <summary>
    /// The score to beat: it holds the fixed targetScore when there are no opponents, otherwise the
    /// growing opponent total.
    /// </summary>
    private int opponentsScore;

    /// <summary>
    /// Rebuilt from scratch each frame in UpdateMainEvent.
    /// </summary>
    [NonSerialized]
    internal float ScoreGot;

    public bool forcePlayerAsBombRushCrew;

    public Racer[] contestants;

    [NonSerialized]
    private bool hasContestants;

    [NonSerialized]
    private CultureInfo cultureInfo;

    private const string SCORE_LABEL_FORMAT = "{0}:";

    public override void InitSceneObject()
    {
        // Cached once here, so later calls assume contestants is non-null whenever this is true.
        hasContestants = contestants != null && contestants.Length != 0;
        cultureInfo = CultureInfo.CurrentCulture;
        base.InitSceneObject();
    }

    public override void StartMainEvent()
    {
        player.score = 0f;
        ScoreGot = 0f;
        timeLimitTimer = timeLimit;
        // Cleared before SetupContestantScore so that only the current contestants can set it.
        hasOpponents = false;
        if (hasContestants)
        {
            SetupContestantScore();
        }
        // With no opponents the goal is the fixed targetScore; with opponents it starts at 0 and
        // climbs.
        if (hasOpponents)
        {
            opponentsScore = 0;
        }
        else
        {
            opponentsScore = targetScore;
        }
        base.StartMainEvent();
    }

    public override void UpdateMainEvent()
    {
        // While the player is busy with a sequence, the timer, scores and UI all pause.
        if (player.IsBusyWithSequence())
        {
            return;
        }
        timeLimitTimer -= Core.dt;
        if (timeLimitTimer < 0f)
        {
            timeLimitTimer = 0f;
        }
        // For example, score 500 plus base 100 times multiplier 3 gives 800.
        ScoreGot = player.score + player.baseScore * player.scoreMultiplier;
        if (hasContestants)
        {
            UpdateContestants();
        }
        SetScoreUI();
        // Without opponents, reaching the target ends the event early; with opponents the contest
        // always runs until time is up.
        if (ScoreGot >= (float)opponentsScore && !hasOpponents)
        {
            SetEncounterState(EncounterState.MAIN_EVENT_SUCCES_DECAY);
            return;
        }
        if (timeLimitTimer <= 0f)
        {
            // A tie counts as success.
            if (ScoreGot >= (float)opponentsScore)
            {
                SetEncounterState(EncounterState.MAIN_EVENT_SUCCES_DECAY);
            }
            else
            {
                SetEncounterState(EncounterState.MAIN_EVENT_FAILED_DECAY);
            }
            return;
        }
        base.UpdateMainEvent();
    }

    /// <summary>
    /// Trims the default float text to the integer digits plus three characters, so 12.3456 keeps
    /// 2+3=5 characters and becomes "12.34". A whole value such as 40 stays "40", and exactly zero
    /// shows "0.00".
    /// </summary>
    private string NiceTimerString(float timer)
    {
        string timerText = timer.ToString();
        int keptLength = $"{(int)timer}".Length + 3;
        if (timerText.Length > keptLength)
        {
            timerText = timerText.Remove(keptLength);
        }
        if ((double)timer == 0.0)
        {
            timerText = "0.00";
        }
        return timerText;
    }

    public override void TriggerDetectPlayer(Collider trigger, Player player)
    {
        // Starts only from OPEN. The player argument is not used.
        if (state == EncounterState.OPEN)
        {
            ActivateEncounter();
        }
    }

    public override void EnterEncounterState(EncounterState setState)
    {
        switch (setState)
        {
            // The score UI is hidden in these three states and shown in every other state.
            case EncounterState.OPEN_STARTUP:
            case EncounterState.OPEN:
            case EncounterState.CLOSED:
                TurnOffScoreUI();
                if (setState == EncounterState.CLOSED && hasContestants)
                {
                    DestroyContestants();
                }
                break;
            default:
                SetScoreUI();
                break;
        }
        if (setState == EncounterState.INTRO)
        {
            // When forced, any character other than these three is replaced through
            // SetPlayerAsMetalhead.
            if (forcePlayerAsBombRushCrew && player.character != Characters.blockGuy && player.character != Characters.spaceGirl && player.character != Characters.metalHead)
            {
                SetPlayerAsMetalhead();
            }
            player.SwitchToEquippedMovestyle(instant: false, showVfx: false, spawnGhost: true, overrideMp3Restart: false);
            player.ActivateAbility(player.switchMoveStyleAbility);
            if (hasContestants)
            {
                EnterEncounterStateContestants();
            }
        }
        if (setState == EncounterState.MAIN_EVENT && hasContestants)
        {
            MainStateContestants();
        }
        // Triggers are live only while OPEN, so the encounter cannot be re-triggered once it is
        // underway.
        if (setState == EncounterState.OPEN)
        {
            ActivateTriggers(@set: true);
        }
        else
        {
            ActivateTriggers(@set: false);
        }
        base.EnterEncounterState(setState);
    }

    public void ActivateTriggers(bool set)
    {
        foreach (Transform item in base.transform)
        {
            // Only direct children on layer 19 are toggled; deeper descendants are not visited.
            if (item.gameObject.layer == 19)
            {
                item.gameObject.SetActive(set);
            }
        }
    }

    public void DestroyContestants()
    {
        for (int i = 0; i < contestants.Length; i++)
        {
            // The null check skips contestants that were never spawned.
            if (contestants[i].player != null)
            {
                WorldHandler.instance.RemovePlayer(contestants[i].player);
                UnityEngine.Object.Destroy(contestants[i].player.gameObject);
            }
        }
    }

    private void SetupContestantScore()
    {
        // The integer Range excludes its maximum, so the first AI tick comes after 3, 4 or 5
        // seconds.
        AITeammatesScoreTimer = UnityEngine.Random.Range(3, 6);
        AIOpponentsScoreTimer = UnityEngine.Random.Range(3, 6);
        // With the defaults, 10000 / (40 / 0.6) = 150 per tick, so opponents end near targetScore
        // when time runs out. Teammates get 150 * 0.33 = 49.5, which is truncated to 49 when
        // added.
        AIOpponentScoreIncrease = (float)targetScore / (timeLimit / AIScoreIncreaseInterval);
        AITeammatesScoreIncrease = ((teammateScoreFactor == 0f) ? 0f : (AIOpponentScoreIncrease * teammateScoreFactor));
        teammatesScore = 0;
        opponentsScore = 0;
        for (int i = 0; i < contestants.Length; i++)
        {
            contestants[i].player.score = 0f;
            // Any crew other than PLAYERS and the enum's zero value marks an opponent.
            if (contestants[i].crew != Crew.PLAYERS && contestants[i].crew != 0)
            {
                hasOpponents = true;
            }
        }
    }

    /// <summary>
    /// True when this contestant's character matches the player's or another PLAYERS-crew
    /// contestant's.
    /// </summary>
    private bool CheckCharacterTeammateDuplicate(int contestantIndex)
    {
        if (contestants[contestantIndex].character == player.character)
        {
            return true;
        }
        for (int i = 0; i < contestants.Length; i++)
        {
            if (contestants[i].crew == Crew.PLAYERS && i != contestantIndex && contestants[contestantIndex].character == contestants[i].character)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cycles blockGuy to metalHead to spaceGirl to blockGuy; any other character maps to
    /// spaceGirl.
    /// </summary>
    private Characters CycleThroughTeammateCharacters(Characters fromChar)
    {
        if (fromChar == Characters.blockGuy)
        {
            return Characters.metalHead;
        }
        if (fromChar == Characters.spaceGirl)
        {
            return Characters.blockGuy;
        }
        return Characters.spaceGirl;
    }

    private void UpdateContestants()
    {
        AITeammatesScoreTimer -= Core.dt;
        if (AITeammatesScoreTimer < 0f)
        {
            teammatesScore += (int)AITeammatesScoreIncrease;
            // The integer Range(-3, 3) yields -3 to 2, so the jitter is -30 to +20 in steps of 10.
            teammatesScore += ((teammateScoreFactor == 0f) ? 0 : (UnityEngine.Random.Range(-3, 3) * 10));
            // Later ticks come every 0.5 to 0.7 seconds.
            AITeammatesScoreTimer = UnityEngine.Random.Range(AIScoreIncreaseInterval - 0.1f, AIScoreIncreaseInterval + 0.1f);
        }
        // ScoreGot was rebuilt just before this call, so adding the cumulative total does not
        // double count.
        ScoreGot += teammatesScore;
        AIOpponentsScoreTimer -= Core.dt;
        if (AIOpponentsScoreTimer < 0f)
        {
            opponentsScore += (int)AIOpponentScoreIncrease;
            opponentsScore += UnityEngine.Random.Range(-3, 3) * 10;
            AIOpponentsScoreTimer = UnityEngine.Random.Range(AIScoreIncreaseInterval - 0.1f, AIScoreIncreaseInterval + 0.1f);
        }
    }

    private void EnterEncounterStateContestants()
    {
        for (int i = 0; i < contestants.Length; i++)
        {
            if (contestants[i].crew == Crew.PLAYERS)
            {
                while (CheckCharacterTeammateDuplicate(i))
                {
                    contestants[i].character = CycleThroughTeammateCharacters(contestants[i].character);
                }
            }
            CharacterProgress characterProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(contestants[i].character);
            // The saved outfit is used only for PLAYERS-crew contestants, while the saved move
            // style is used whenever progress exists.
            contestants[i].player = WorldHandler.instance.SetupAIPlayerAt(contestants[i].spawner, contestants[i].character, PlayerType.RACER_AI, (characterProgress != null && contestants[i].crew == Crew.PLAYERS) ? characterProgress.outfit : contestants[i].outfit, (characterProgress != null) ? characterProgress.moveStyle : contestants[i].moveStyle, contestants[i].crew);
            // A path found by ID takes priority; otherwise the contestant's own path is used.
            PlayerAIPath pathFromPathID = WorldHandler.instance.GetPathFromPathID(contestants[i].pathID);
            if (pathFromPathID != null)
            {
                contestants[i].player.AI.SetPath(pathFromPathID, setWaypointAlso: true);
            }
            else
            {
                contestants[i].player.AI.SetPath(contestants[i].path, setWaypointAlso: true);
            }
            // Input stays off until MainStateContestants enables it at the start of MAIN_EVENT.
            contestants[i].player.userInputEnabled = false;
            contestants[i].player.SwitchToEquippedMovestyle(instant: false, showVfx: false, spawnGhost: true, overrideMp3Restart: false);
            contestants[i].player.ActivateAbility(contestants[i].player.switchMoveStyleAbility);
        }
    }

    private void MainStateContestants()
    {
        for (int i = 0; i < contestants.Length; i++)
        {
            contestants[i].player.AI.StartFirstPath();
            contestants[i].player.userInputEnabled = true;
        }
    }

    public void SetScoreUI()
    {
        string timeLimitText = NiceTimerString(timeLimitTimer);
        GameplayUI gameplay = Core.Instance.UIManager.gameplay;
        gameplay.challengeGroup.SetActive(true);
        gameplay.timeLimitLabel.text = timeLimitText;
        // The target label shows opponentsScore: either the fixed target or the live opponent
        // total.
        gameplay.targetScoreLabel.text = FormattingUtility.FormatPlayerScore(cultureInfo, opponentsScore);
        gameplay.totalScoreLabel.text = FormattingUtility.FormatPlayerScore(cultureInfo, ScoreGot);
        gameplay.targetScoreTitleLabel.text = string.Format(SCORE_LABEL_FORMAT, targetScoreName);
        gameplay.totalScoreTitleLabel.text = string.Format(SCORE_LABEL_FORMAT, scoreName);
    }

    public void TurnOffScoreUI()
    {
        GameplayUI gameplay = Core.Instance.UIManager.gameplay;
        gameplay.challengeGroup.SetActive(false);
        gameplay.timeLimitLabel.text = "";
        gameplay.targetScoreLabel.text = "";
        gameplay.totalScoreLabel.text = "";
        gameplay.targetScoreTitleLabel.text = "";
        gameplay.totalScoreTitleLabel.text = "";
    }

    public override void ActivateEncounter()
    {
        // Removes contestants left from an earlier attempt before restarting.
        if (hasContestants)
        {
            DestroyContestants();
        }
        base.ActivateEncounter();
    }
}
