/*
 * PlayMaker action that shows the end-of-game summary popup once it wins the shared UI lock. It
 * fills the popup's FSM variables from the local player's stats, counts unlocked perks over all
 * main-quest sectors, and sets Steam achievements for reputation, death count and the flagship's
 * final loadout. The game time scale is held at zero while the popup is up. Each frame it waits
 * for the panel object to be destroyed and then fires continueEvent; OnExit saves the death count,
 * releases the lock, restores the time scale and destroys a panel that is still present.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Shows game summary panel popup")]
    public class GameSummaryPanel : FsmStateAction
    {
        public FsmEvent continueEvent;
        /// <summary>
        /// Null until Start runs; becoming null again afterwards means the panel was destroyed and
        /// the action may continue.
        /// </summary>
        GameSummaryPanelUI uiPanel;
        float lastTimeScale;
        /// <summary>
        /// True once the UI lock is taken and Start has run; it guards the unlock and the
        /// time-scale restore in OnExit.
        /// </summary>
        bool started;

	/// <summary>
	/// Holds the incremented count between Start and OnExit; zero means nothing is written back.
	/// </summary>
	int deathCount = 0;
	const string DEATH_COUNT_SAVE_PATH = "permanent.es2?tag=deathCount";

        //---

        public override void OnEnter()
        {
	    deathCount = 0;
            started = false;
            // If another owner holds the UI lock, OnUpdate keeps retrying each frame.
            if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent))
            {
                Start();
            }
        }

        void Start()
        {
            started = true;
            uiPanel = CreateIfNeeded.Do<GameSummaryPanelUI>(UISkin.Instance.gameSummaryPrefab);

            var uiFsmVariables = uiPanel.Fsm.FsmVariables;
	    PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
	    if (pd != null)
	    {
		// Divided by 60 before display, e.g. 5400 becomes 90.
		uiFsmVariables.GetFsmFloat("missionDuration").Value = pd.realTimePassed / 60f;
		uiFsmVariables.GetFsmFloat("battlesSurvivedFloat").Value = (float)pd.battlesSurvived;
		uiFsmVariables.GetFsmFloat("shipsDestroyedFloat").Value = (float)pd.shipsDestroyed;
		uiFsmVariables.GetFsmFloat("modulesFoundFloat").Value = (float)pd.modulesFound;
		uiFsmVariables.GetFsmFloat("planetsVisitedFloat").Value = (float)pd.planetsVisited;
		uiFsmVariables.GetFsmFloat("repPointsFloat").Value = (float)pd.RepPoints;

		List<int> unlockedItemIds = UnlockItem.LoadUnlockedItems();
		int totalPerks = 0;
		int unlockedPerks = 0;
		var mq = MainQuest.Instance;
		foreach (var sec in mq.sectors)
		{
		    int secTotal, secUnlocked;
		    CountPerks(out secTotal, out secUnlocked, sec, unlockedItemIds);
		    totalPerks += secTotal;
		    unlockedPerks += secUnlocked;
		}
		// Shown as "unlocked / total", e.g. "3 / 12".
		uiFsmVariables.GetFsmString("perksStr").Value = unlockedPerks + " / " + totalPerks;

		// Achievements.

		if (pd.RepPoints >= 50 && pd.RepPoints <= 69)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.THE_RANDOMNESS_DABBLER_1);
		}
		else if (pd.RepPoints >= 70 && pd.RepPoints <= 99)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.THE_CHAOS_MODELLING_ENTHUSIAST_1);
		}
		else if (pd.RepPoints >= 123)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.THE_MASTER_OF_COINCIDENCES_1);
		}

		deathCount = LoadDeathCount();
		// This summary counts as one more death; the new total is saved in OnExit.
		deathCount++;
		// Thresholds are checked independently, so reaching a high one sets every lower one too: a
		// count of 9 sets the 9, 7, 5, 3 and 2 achievements.
		if (deathCount >= 77)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_77_TIMES_1);
		}
		if (deathCount >= 50)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_50_TIMES_1);
		}
		if (deathCount >= 40)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_40_TIMES_1);
		}
		if (deathCount >= 33)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_33_TIMES_1);
		}
		if (deathCount >= 25)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_25_TIMES_1);
		}
		if (deathCount >= 17)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_17_TIMES_1);
		}
		if (deathCount >= 14)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_14_TIMES_1);
		}
		if (deathCount >= 9)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_9_TIMES_1);
		}
		if (deathCount >= 7)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_7_TIMES_1);
		}
		if (deathCount >= 5)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_5_TIMES_1);
		}
		if (deathCount >= 3)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_3_TIMES_1);
		}
		if (deathCount >= 2)
		{
		    SteamAchievements.Set(SteamAchievements.Enum.DIE_2_TIMES_1);
		}

		var fs = pd.Flagship;
		if (fs != null)
		{
		    PlayerDeathRelatedAchievementsCheck(fs);
		}
	    }

            // The time scale is saved and zeroed even when no player data was found; OnExit
            // restores it.
            lastTimeScale = SolretorTime.timeScale;
            SolretorTime.timeScale = 0;
        }

	/// <summary>
	/// The death counter lives in the permanent save file; it is read here and written by
	/// SaveDeathCount.
	/// </summary>
	public static int LoadDeathCount()
	{
	    return SolretorES2.LoadOrDefault<int>(DEATH_COUNT_SAVE_PATH);
	}

	public static void SaveDeathCount(int cnt)
	{
	    ES2.Save<int>(cnt, DEATH_COUNT_SAVE_PATH);
	}

	/// <summary>
	/// Checks the given ship's modules at death. Two or more nukes, no warp module, no engine, and
	/// an owner fuel total at or below zero each set their own achievement.
	/// </summary>
	public static void PlayerDeathRelatedAchievementsCheck(Ship ps)
	{
	    int nukeCount = 0;
	    int warpCount = 0;
	    int engineCount = 0;
	    foreach (var mod in ps.Modules)
	    {
		if (mod != null)
		{
		    if (mod.type == ShipModule.Type.Weapon_Nuke)
		    {
			nukeCount++;
		    }
		    else if (mod.type == ShipModule.Type.Warp)
		    {
			warpCount++;
		    }
		    else if (mod.type == ShipModule.Type.Engine)
		    {
			engineCount++;
		    }
		}
	    }
	    if (nukeCount >= 2)
	    {
		SteamAchievements.Set(SteamAchievements.Enum.THE_HOARDER_S_END_1);
	    }
	    if (warpCount <= 0)
	    {
		SteamAchievements.Set(SteamAchievements.Enum.WE_FORGOT_TO_BRING_BACKUPS_1);
	    }
	    if (engineCount <= 0)
	    {
		SteamAchievements.Set(SteamAchievements.Enum.IT_S_NOT_EVEN_FAIR_1);
	    }

	    var pd = PerFrameCache.FindPlayerData(ps.Ownership.GetOwner());
	    if (pd.Fuel.Total <= 0)
	    {
		SteamAchievements.Set(SteamAchievements.Enum.I_KNEW_THIS_WAS_GOING_TO_HAPPEN_1);
	    }
	}

	/// <summary>
	/// Counts a sector's perks and how many of them have an id in unlockedItemIds. Perks come from
	/// the end-of-sector pool, where only items with an IUnlockableItem component count, and from
	/// otherUnlockablePerks, where null entries are skipped; a perk listed twice is counted twice.
	/// </summary>
	public static void CountPerks(
	    out int unlockablePerksInThisSector
	    , out int perksUnlockedInThisSector
	    , Sector sector
	    , List<int> unlockedItemIds
	)
	{
	    unlockablePerksInThisSector = 0;
	    perksUnlockedInThisSector = 0;
	    if (sector.sectorEndUnlockablePerkPool != null)
	    {
		foreach (var go in sector.sectorEndUnlockablePerkPool.items)
		{
		    var perkComp = go.GetComponent(typeof(IUnlockableItem));
		    if (perkComp != null)
		    {
			unlockablePerksInThisSector++;
			
			if (unlockedItemIds.Exists(delegate(int id) {
				    return id == (perkComp as IUnlockableItem).SavegamePrefabId;
				}))
			{
			    perksUnlockedInThisSector++;
			}
		    }
		}
	    }
	    foreach (var perkGO in sector.otherUnlockablePerks)
	    {
		if (perkGO != null)
		{
		    unlockablePerksInThisSector++;
		    
		    if (unlockedItemIds.Exists(delegate(int id) {
				return id == perkGO.SavegamePrefabId;
			    }))
		    {
			perksUnlockedInThisSector++;
		    }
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

            // The panel object is gone, so the popup was closed: continue the FSM.
            if (uiPanel == null)
            {
                Fsm.Event(continueEvent);
                Finish();
            }
        }

        // Called when the state is exited.
        public override void OnExit()
        {
	    // Written only when Start found player data and computed a count.
	    if (deathCount > 0)
	    {
		SaveDeathCount(deathCount);
	    }
            if (started)
            {
                SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);
                SolretorTime.timeScale = lastTimeScale;
            }
            if (uiPanel != null)
            {
                Object.Destroy(uiPanel.gameObject);
            }
        }
    }
}
