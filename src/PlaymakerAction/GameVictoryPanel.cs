/*
 * PlayMaker action that shows the victory panel once it holds the shared UI lock. It derives a
 * fate score from the local player's crew and play statistics and adds it to reputation points. It
 * also sets win achievements, plays an optional clip, zeroes the time scale and disables the time
 * controls. Each frame UpdateUI reveals the statistic rows one after another with counting numbers
 * until the close button appears; when the panel object is destroyed, okEvent fires and OnExit
 * releases the lock, audio, controls and time scale.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI")]
    [Tooltip("...")]
    public class GameVictoryPanel : FsmStateAction
    {
        [ObjectType(typeof(AudioClip))]
        [Tooltip("Optionally play a 'one shot' AudioClip. NOTE: Volume cannot be adjusted while playing a 'one shot' AudioClip.")]
        public FsmObject audioClip;

        public FsmBool audioNoFade;

        public FsmEvent okEvent;
        /// <summary>
        /// Speed of the counting animation, in units shown per second.
        /// </summary>
        public FsmFloat countsPerSecond = new FsmFloat { Value = 5f };
        /// <summary>
        /// Minimum time each row stays before the next row appears, even if its count finished
        /// earlier.
        /// </summary>
        public FsmFloat minSecondsPerLine = new FsmFloat { Value = 2f };

        bool started;
        /// <summary>
        /// Kept apart from started: without player data, Start takes the lock but never touches the
        /// time scale.
        /// </summary>
        bool timeScaleSaved;
	float lastTimeScale;
	GameVictoryPanelUI ui;
        AudioPlayWithFade.Ctx audioCtx;

	int petCount = 0;
	int friendsMet = 0;
	int loversMet = 0;
	int fate = 0;

	/// <summary>
	/// Seconds the current row has been animating, using Unity's unscaled frame time; it is reset
	/// each time a new row is revealed.
	/// </summary>
	float timer;
	
        //---

        public override void OnEnter()
        {
	    SectorMapPanelUI.Close();
	    
            started = false;
            if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent))
            {
                Start();
            }
        }

	/// <summary>
	/// Advances a row only while it is shown and the row after it is not, so only the newest row
	/// counts. The count moves toward value, downward for negatives, and the row is done once it
	/// reaches value and has been up for minSecondsPerLine. Then the next row is revealed and the
	/// timer restarts. With 5 counts per second and a 2 second minimum, 12 is reached after 2.4
	/// seconds and hands over at once, while 3 waits the full 2 seconds.
	/// </summary>
	bool AnimateValueInText(Text text, string template, int value, Text nextText)
	{
	    if (text.gameObject.activeInHierarchy
		    && (nextText == null
			|| !nextText.gameObject.activeInHierarchy))
	    {
		float t = value >= 0
		    ? Mathf.Min((float)value, timer * countsPerSecond.Value)
		    : Mathf.Max((float)value, -timer * countsPerSecond.Value);
		text.text = string.Format(template, Mathf.FloorToInt(t));
		if (t == value && timer >= minSecondsPerLine.Value)
		{
		    if (nextText != null)
		    {
			nextText.transform.parent.gameObject.SetActive(true);
			timer = 0f;
		    }
		    // The last row, which has no next row, keeps returning true on later calls.
		    return true;
		}
		else
		{
		    timer += Time.unscaledDeltaTime;
		}
	    }
	    return false;
	}

        void Start()
        {
            started = true;
            ui = CreateIfNeeded.Do<GameVictoryPanelUI>(UISkin.Instance.gameVictoryPrefab);

	    PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (pd != null)
	    {
		int cnt = 0;
		petCount = 0;
		foreach (var kv in pd.crewRecords)
		{
		    if (kv.Value.crewType == Crewmember.Type.Pet)
		    {
			petCount++;
		    }
		    cnt++;
		}
		// Friend and lover counts come from the crew record total: 7 records give round(5.6) = 6
		// friends and round(1.4) + 2 = 3 lovers.
		friendsMet = Mathf.RoundToInt(cnt * 0.8f);
		loversMet = Mathf.RoundToInt(cnt * 0.2f) + 2;

		// Crew-based counts weigh 1 each and the event counts weigh 0.2. Slow-motion and pause
		// uses weigh 0, so they are shown but never change the score. Example: 1 pet, 6 friends, 3
		// lovers and 10 battles survived give 12 fate.
		float fateF = petCount * 1.0f
		    + friendsMet * 1.0f
		    + loversMet * 1.0f
		    + pd.dumpExcessCount * 0.2f
		    + pd.allEnemyShipsEscapedCount * 0.2f
		    + pd.playerShipEscapeCount * 0.2f
		    + pd.sosUseCount * 0.2f
		    + pd.battlesSurvived * 0.2f
		    + pd.beautyMomentsCount * 0.2f
		    + pd.slowMoUseCount * 0.0f
		    + pd.pauseUseCount * 0.0f;
		fate = Mathf.RoundToInt(fateF);
		pd.RepPoints += fate;

		// Hides every row but the first, then draws the first frame.
		PrepareUpdateUI();
		UpdateUI();

		DoAchievements();

                audioCtx = AudioPlayWithFade.Enter(Fsm.GameObject, audioClip.Value as AudioClip, audioNoFade.Value);

                lastTimeScale = SolretorTime.timeScale;
                timeScaleSaved = true;
                SolretorTime.timeScale = 0f;
                TimePanelControls.ControlsDisabled = true;
	    }
	    else
	    {
                // Without player data the FSM moves on at once; the lock is still held for OnExit
                // to release, and the time scale is never saved.
                Fsm.Event(okEvent);
                Finish();
	    }
        }

	/// <summary>
	/// Resets the reveal chain: only the first row is visible, and the close button is hidden.
	/// </summary>
	void PrepareUpdateUI()
	{
	    ui.pets.transform.parent.gameObject.SetActive(true);
	    ui.friends.transform.parent.gameObject.SetActive(false);
	    ui.lovers.transform.parent.gameObject.SetActive(false);
	    ui.demExcess.transform.parent.gameObject.SetActive(false);
	    ui.demGreed.transform.parent.gameObject.SetActive(false);
	    ui.demDefeat.transform.parent.gameObject.SetActive(false);
	    ui.helpHope.transform.parent.gameObject.SetActive(false);
	    ui.fearLoss.transform.parent.gameObject.SetActive(false);
	    ui.moments.transform.parent.gameObject.SetActive(false);
	    ui.timeStretched.transform.parent.gameObject.SetActive(false);
	    ui.timeValuable.transform.parent.gameObject.SetActive(false);
	    ui.fate.transform.parent.gameObject.SetActive(false);
	    ui.close.gameObject.SetActive(false);
	    timer = 0;
	}

	/// <summary>
	/// Rows are chained in display order, each call passing the next row; the statistics are read
	/// from player data again every frame.
	/// </summary>
	void UpdateUI()
	{
	    PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
	    AnimateValueInText(ui.pets, Localization.TT("Pets taken care of: {0}"), petCount
			       , ui.friends);
	    AnimateValueInText(ui.friends, Localization.TT("Friends met: {0}"), friendsMet
			       , ui.lovers);
	    AnimateValueInText(ui.lovers, Localization.TT("Lovers met: {0}"), loversMet
			       , ui.demExcess);
	    AnimateValueInText(ui.demExcess, Localization.TT("Demoralization due to Excess overcome {0} times"), pd.dumpExcessCount
			       , ui.demGreed);
	    AnimateValueInText(ui.demGreed, Localization.TT("Demoralization by Greed overcome {0} times"), pd.allEnemyShipsEscapedCount
			       , ui.demDefeat);
	    AnimateValueInText(ui.demDefeat, Localization.TT("Demoralization by Defeat overcome {0} times"), pd.playerShipEscapeCount
			       , ui.helpHope);
	    AnimateValueInText(ui.helpHope, Localization.TT("Hope of External Help experienced at least {0} times"), pd.sosUseCount
			       , ui.fearLoss);
	    AnimateValueInText(ui.fearLoss, Localization.TT("Fear of Loss personally confronted {0} times"), pd.battlesSurvived
			       , ui.moments);
	    AnimateValueInText(ui.moments, Localization.TT("Moments of natural beauty enjoyed {0} times"), pd.beautyMomentsCount
			       , ui.timeStretched);
	    AnimateValueInText(ui.timeStretched, Localization.TT("Time streched {0} times"), pd.slowMoUseCount
			       , ui.timeValuable);
	    AnimateValueInText(ui.timeValuable, Localization.TT("Time for the most valuable thing in the world taken {0} times"), pd.pauseUseCount
			       , ui.fate);
	    bool done = AnimateValueInText(ui.fate, Localization.TT("FINAL SCORE: {0} fate"), fate, null);
	    // The close button is shown once the final score row finishes.
	    if (done && !ui.close.gameObject.activeSelf)
	    {
		ui.close.gameObject.SetActive(true);
	    }
	}

	/// <summary>
	/// The starting sector number comes from the main quest FSM variable and is 0 when it cannot be
	/// found. The flagship names its own win achievement and the sector it requires. A max health
	/// under 5 sets both health achievements.
	/// </summary>
	void DoAchievements()
	{
	    var mq = MainQuest.Instance;
	    FsmInt sfi = mq != null
		? mq.Fsm.FsmVariables.FindFsmInt("starting sector number")
		: null;
	    int sectorNumber = sfi != null ? sfi.Value : 0;
	    if (WorldRules.Impermanent.ironman && sectorNumber == 1)
	    {
		SteamAchievements.Set(SteamAchievements.Enum.THE_WAY_OF_THE_TORTOISE_1);
	    }
	    var fs = PerFrameCache.FindFlagship(Ownership.Owner.Me);
	    if (fs != null)
	    {
		if (sectorNumber == fs.winGameAchievementRequireSectorNumber)
		{
		    SteamAchievements.Set(fs.winGameAchievement);
		}
		if (fs.MaxHealth < 10)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.THE_AVATAR_OF_RESILIENCE_1);
		}
		if (fs.MaxHealth < 5)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.THE_AVATARS_OF_DETERMINATION_1);
		}
	    }
	}

        public override void OnUpdate()
        {
            if (!started)
            {
                if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent))
                {
                    Start();
                }
                else
                {
                    return;
                }
            }

            AudioPlayWithFade.Update(audioCtx);

            // A destroyed panel means it was closed, so okEvent fires.
            if (ui != null)
	    {
		UpdateUI();
	    }
	    else
            {
                Fsm.Event(okEvent);
                Finish();
            }
        }

        public override void OnExit()
        {
            // Does nothing if Start never ran; the time scale is restored only if Start saved it.
            if (!started)
                return;
            SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);
            AudioPlayWithFade.Exit(audioCtx);
            TimePanelControls.ControlsDisabled = false;
            if (timeScaleSaved)
            {
                SolretorTime.timeScale = lastTimeScale;
                timeScaleSaved = false;
            }
	    DestroyIfPresent.Do<GameVictoryPanelUI>(UISkin.Instance.gameVictoryPrefab);
        }
    }
}
