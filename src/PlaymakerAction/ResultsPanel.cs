/*
 * Works out what an event does to the player, then passes those numbers to a separate results
 * panel. It covers ship health, six cargo resources, credits, reputation, crew health and count,
 * and new modules, and writes each value into a named variable of an FSM built from the UI skin's
 * resultsPrefab. Entering the state closes the sector map and tries to take the shared UI lock;
 * while another holder keeps it, Start is deferred and OnUpdate retries every frame. When the
 * panel FSM finishes, the action fires finishedEvent or the chosen choice event and finishes.
 * OnExit releases the lock only if Start ran, applies POI text overrides and destroys the panel.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
namespace SOLRETOR.PlaymakerAction
{
 
[ActionCategory("POI")]
[Tooltip("Shows popup that gives or takes resources. May have choices")]
public class ResultsPanel : FsmStateAction
{
	[Tooltip("If set and has items, then a random picture is taken from pool (inside a POI the same random item index is used every time)")]
	[ObjectType(typeof(SpritePool))]
	public FsmObject picturePool;

	[Tooltip("If picturePool was not set or was empty, then this is used")]
	[ObjectType(typeof(Sprite))]
	public FsmObject picture;

	[ObjectType(typeof(AudioClip))]
	[Tooltip("Optionally play a 'one shot' AudioClip. NOTE: Volume cannot be adjusted while playing a 'one shot' AudioClip.")]
	public FsmObject audioClip;

	/// <summary>
	/// Passed as the third argument of AudioPlayWithFade.Enter together with audioClip.
	/// </summary>
	public FsmBool audioNoFade;

	[Tooltip("If set then picture won't be stretched, darkened and put on background too")]
	public FsmBool dontDoLargeBg;

	[Tooltip("Popup title. If None then current POI name is used or sector name if this ResultsPanel is in main quest")]
	[Localized]
	public FsmString title;

	[Tooltip("If set and has items, then a random text is taken from here (inside a POI the same random item index is used every time)")]
	[ObjectType(typeof(StringPool))]
	[Localized]
	public FsmObject textPool;

	[Tooltip("If textPool was not set or was empty, then this is used")]
	[UIHint(UIHint.TextArea)]
	[Localized]
	public string text2;

	[Tooltip("Markers like {0}, {1}, {2} in text are replaced with corresponding items in replacements array")]
	public FsmString[] replacements;

	[Tooltip("Instead of showing resource related popup add resources silently. Also, cargo panel won't be opened")]
	public FsmBool noPopup;

	/// <summary>
	/// Parsed by ParseIntExpr; here "max" resolves to the resource's SoftMax minus its current
	/// Total, so it tops the resource up.
	/// </summary>
	[Tooltip("Fuel to get or loose (any battle loot fuel is implicitly added here). Format: 10, -10..20, max")]
	public FsmString Fuel;

	[Tooltip("Organics to get or loose (any battle loot organics is implicitly added here). Format: 10, -10..20, max")]
	public FsmString Organics;

	[Tooltip("Explosives to get or loose (any battle loot explosives is implicitly added here). Format: 10, -10..20, max")]
	public FsmString Explosives;

	[Tooltip("Exotics to get or loose (any battle loot exotics is implicitly added here). Format: 10, -10..20, max")]
	public FsmString Exotics;

	[Tooltip("Synthetics to get or loose (any battle loot synthetics is implicitly added here). Format: 10, -10..20, max")]
	public FsmString Synthetics;

	[Tooltip("Metals to get or loose (any battle loot metals is implicitly added here). Format: 10, -10..20, max")]
	public FsmString Metals;

	/// <summary>
	/// Credits are parsed with no max provider, so "max" reaches the parse-failure path, logs an
	/// error and counts as 0.
	/// </summary>
	[Tooltip("Credits to get or loose (any battle loot credits is implicitly added here). Format: 10, -10..20")]
	public FsmString Credits;

	[Tooltip("If ticked then research credits bonus (from player crew science skill) is added to credits to get. Only if credits are taken, research bonus has no effect")]
	public FsmBool addResearchCreditsBonus;

	[Tooltip("Rep points to get or loose. Format: 10, -10..20")]
	public FsmString RepPoints;

	[Tooltip("Text shown next to resource that changed")]
	[Localized]
	public FsmString reasonToDisplay = new FsmString() { UseVariable = true, Value = null };

	[Tooltip("Heal or damage player ship. Format: 10, -10..20, max (damage tokens are taken from WorldRules.defaultDamageTokenPool)")]
	public FsmString Health;

	[Tooltip("If checked then at least 1 ship health will remain")]
	public FsmBool healthNoKill;

	[Tooltip("Number of modules that player gets (any battle loot modules are implicitly added). Format: 1, 3..4. New modules are taken from modulePool")]
	public FsmString ModuleCount;

	[Tooltip("List of module prefabs or module pools. Pools and prefabs can be mixed")]
	[ArrayEditor(VariableType.GameObject)]
	public FsmArray modulePool;

	[Tooltip("Check if you have specific list of modules in modulePool you want to give (if modulePool list is complex, has multiple pools for example, then uniqueness is not quaranteed)")]
	public FsmBool modulePoolAllowDuplicates = new FsmBool() { Value = true };

	[Tooltip("Modules to get may be damaged by percent from their max health (applies to modules from battle loot too). This is the lower bound")]
	[Range(0, 100)]
	public FsmFloat moduleDmgPercentMin;

	[Tooltip("Modules to get may be damaged by percent from their max health (applies to modules from battle loot too). This is the higher bound")]
	[Range(0, 100)]
	public FsmFloat moduleDmgPercentMax;

	[Tooltip("Heal or damage crew. Each point is distributed one by one between crewHealthCrewCount crewmembers. Only has effect on Regular crew")]
	public FsmString CrewHealth;

	/// <summary>
	/// Empty text, or "max" through its provider, becomes 1000 in crewHealthCrewCount, used as "all
	/// crew".
	/// </summary>
	[Tooltip("Number of crew on which crewHealth and crewMaxHealth is applied to. Format: 1, 3..5, max. If left empty or max then all crew is used")]
	public FsmString divideBetweenHowManyCrew;

	[Tooltip("If set then no crew is killed (at least one health will remain)")]
	public FsmBool crewHealthNoKill;

	[Tooltip("Increase or lower crew max health. Points are distributed one by one to random crew. Does not have effect on pets. Crew max health won't go lower than one")]
	public FsmString CrewMaxHealth;

	[Tooltip("Number of crew that player gets or looses. Format: 1, -3..4. New crew is taken from crewmemberPool. Lost crew dissapears instantly. Player will only loose Regular and Drone crew (not Pets)")]
	public FsmString CrewCount;

	[Tooltip("If ticked then crew doesn't die, but just leaves. No memorial service is held")]
	public FsmBool crewDidntDie;

	[Tooltip("List of module prefabs or crew pools. Pools and prefabs can be mixed")]
	[ArrayEditor(VariableType.GameObject)]
	public FsmArray crewmemberPool;

	[Tooltip("If not empty then new crew will get this name")]
	public FsmString crewNameOverride;

	[Tooltip("If not empty then new crew will get this description")]
	[Localized]
	public FsmString crewDescriptionOverride;

	[Tooltip("Log line written for each crewmember who dies DUE TO negative CrewCount. If None then default crew dieMessage is shown. If empty no message is shown. {0} is replaced with crew name")]
	[Localized]
	public FsmString crewDeathMessage = new FsmString() { UseVariable = true };

	[Tooltip("If there are no choices, then OK button is shown and finishedEvent is sent when it's clicked")]
	public FsmEvent finishedEvent;

	[ArrayEditor(VariableType.String, "Text")]
	[Localized]
	public FsmArray choiceTexts;

	/// <summary>
	/// Indexed by the panel's choiceResult; if empty, finishedEvent is sent instead.
	/// </summary>
	public FsmEvent[] choiceEvents;

	[Tooltip("Only available if used in POI. If not None then sets POI second line in starmap")]
	[Localized]
	public FsmString newName2 = new FsmString() { UseVariable = true };

	[Tooltip("Only available if used in POI. If not None then sets POI third line in starmap")]
	[Localized]
	public FsmString newName3 = new FsmString() { UseVariable = true };

	[Tooltip("Only available if used in POI. If not None then sets POI line shown in sector map")]
	[Localized]
	public FsmString newSectorText = new FsmString() { UseVariable = true };

	/// <summary>
	/// Panel FSM obtained in Start; OnUpdate reads it only after started is true.
	/// </summary>
	PlayMakerFSM fsm;
	AudioPlayWithFade.Ctx audioCtx;
	/// <summary>
	/// Static, so one value is shared by every ResultsPanel: copied into the panel in Start, read
	/// back each update, reset in OnExit.
	/// </summary>
	public static bool resourcesGiven;
	/// <summary>
	/// True once Start has run, which only happens after this action took the UI lock.
	/// </summary>
	bool started;

	public override void OnEnter()
	{
		started = false;
		SOLRETOR.UI.SectorMapPanelUI.Close();
		// On failure started stays false and OnUpdate keeps retrying the lock.
		if (!SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) return;
		Start();
	}
	
	void Start()
	{
		started = true;
		var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
		fsm = CreateIfNeeded.Do<PlayMakerFSM>(SOLRETOR.UI.UISkin.Instance.resultsPrefab);
		var fsmVars = fsm.FsmVariables;

		POI poi = POI.Current;

		fsmVars.GetFsmString("title").Value = ChoicePanel.GetTitle(Fsm, title);
		fsmVars.GetFsmObject("picture").Value = Pool<Sprite>.TakeRandomItem(picturePool.Value as SpritePool, picture.Value as Sprite, poi);
		string pickedText = Localization.TT(Pool<string>.TakeRandomItem(textPool.Value as StringPool, text2, poi));
		fsmVars.GetFsmString("text").Value = ChoicePanel.MakeReplacements(pickedText, replacements);
		fsmVars.GetFsmBool("resources given").Value = resourcesGiven;

		Ship ship = pd.Flagship;
		if (ship != null)
		{
			// In ironman the pool is current health capped at max health; otherwise it is health
			// plus max health, capped at twice max health.
			int syHp = ship.Health, syMaxHp = ship.MaxHealth;
			int max = WorldRules.Impermanent.ironman ? syHp : syHp + syMaxHp;
			int syMaxMax = WorldRules.Impermanent.ironman ? syMaxHp : syMaxHp * 2;
			int delta = ParseIntExpr(Health.Value, () => syMaxHp - syHp);
			// Example, non-ironman with 30 of 50 hp: max=80, cap=100. "max" gives 20, and
			// Clamp(100,0,100)-80=20. "-100" gives Clamp(-20,0,100)-80=-80. With healthNoKill it
			// gives -79 instead, leaving one point.
			delta = healthNoKill.Value && -delta >= max ? -max + 1 : Mathf.Clamp(max + delta, 0, syMaxMax) - max;
			// True only when the clamped loss uses up the whole pool, for example -80 against max
			// 80.
			bool deadByShip = -delta >= max;
			fsmVars.GetFsmInt("health").Value = delta;
			fsmVars.GetFsmBool("dead by ship").Value = deadByShip;
		}

		var batLoot = pd.battleLoot; // Implicitly add battle loot here, so that they are shown in dialog
		// These locals shadow the fields of the same names, so the fields are read through this.
		// below.
		var Fuel = pd.Fuel.Total;
		var Organics = pd.Organics.Total;
		var Explosives = pd.Explosives.Total;
		var Exotics = pd.Exotics.Total;
		var Synthetics = pd.Synthetics.Total;
		var Metals = pd.Metals.Total;

		// Battle loot is added after "max" is resolved. Example: total 40, SoftMax 100, "max"
		// gives 60, plus 5 loot gives 65, which goes past SoftMax.
		int deltaf = ParseIntExpr(this.Fuel.Value, () => pd.Fuel.SoftMax - Fuel) + (int)batLoot.fuel;
		int deltao = ParseIntExpr(this.Organics.Value, () => pd.Organics.SoftMax - Organics) + (int)batLoot.organics;
		int deltae = ParseIntExpr(this.Explosives.Value, () => pd.Explosives.SoftMax - Explosives) + (int)batLoot.explosives;
		int deltax = ParseIntExpr(this.Exotics.Value, () => pd.Exotics.SoftMax - Exotics) + (int)batLoot.exotics;
		int deltas = ParseIntExpr(this.Synthetics.Value, () => pd.Synthetics.SoftMax - Synthetics) + (int)batLoot.synthetics;
		int deltam = ParseIntExpr(this.Metals.Value, () => pd.Metals.SoftMax - Metals) + (int)batLoot.metals;
		int deltac = ParseIntExpr(Credits.Value, null) + (int)batLoot.credits;
		// The research bonus applies only when the net credit change, loot included, is zero or
		// positive.
		if (deltac >= 0 && addResearchCreditsBonus.Value) deltac += WorldRules.ScienceSkillEffects.EffectiveCreditsBonus(Ownership.Owner.Me);

		// Clamping the new total at zero turns the delta into the largest loss possible. Example:
		// total 10, delta -25 gives Clamp(-15)=0, minus 10, so -10.
		fsmVars.GetFsmInt("fuel").Value = Mathf.Clamp(Fuel + deltaf, 0, int.MaxValue) - Fuel;
		fsmVars.GetFsmInt("organics").Value = Mathf.Clamp(Organics + deltao, 0, int.MaxValue) - Organics;
		fsmVars.GetFsmInt("explosives").Value = Mathf.Clamp(Explosives + deltae, 0, int.MaxValue) - Explosives;
		fsmVars.GetFsmInt("exotics").Value = Mathf.Clamp(Exotics + deltax, 0, int.MaxValue) - Exotics;
		fsmVars.GetFsmInt("synthetics").Value = Mathf.Clamp(Synthetics + deltas, 0, int.MaxValue) - Synthetics;
		fsmVars.GetFsmInt("metals").Value = Mathf.Clamp(Metals + deltam, 0, int.MaxValue) - Metals;
		// Same floor at zero for credits and, below, reputation points.
		fsmVars.GetFsmInt("credits").Value = Mathf.Max(pd.Credits + deltac, 0) - pd.Credits;
		int reppoints = ParseIntExpr(RepPoints.Value, null);
		fsmVars.GetFsmInt("repPoints").Value = Mathf.Max(pd.RepPoints + reppoints, 0) - pd.RepPoints;

		bool dead = false;

		int crewHealth = ParseIntExpr(CrewHealth.Value, null);
		int crewMaxHealth = ParseIntExpr(CrewMaxHealth.Value, null);
		// 0 when neither crew health nor crew max health changes. Otherwise 1000 for empty text,
		// or the parsed count, for example "2..3" gives 2 or 3.
		int crewCount = crewHealth == 0 && crewMaxHealth == 0 ? 0 : string.IsNullOrEmpty(divideBetweenHowManyCrew.Value)
			? 1000 : ParseIntExpr(divideBetweenHowManyCrew.Value, () => 1000);

		// If we want to kill crew by CrewHealth then check if there will be no crew at all, in which case show 'died' panel
		if (crewHealth < 0 && !crewHealthNoKill.Value)
		{
			// Sums the health of deletable crew owned by this player; a loss at least this large
			// wipes them all out.
			int allHealth = 0;
			foreach (var crew in PerFrameCache.CachedCrewmembers)
			{
				if (crew != null && UpdatePlayerData.CrewIsDeletable(crew) && crew.Ownership.GetOwner() == Ownership.Owner.Me)
				{
					allHealth += crew.Health;
				}
			}
			if (-crewHealth >= allHealth) dead = true;

			// When both values are negative the sum above still counts only current health, so an
			// error is logged.
			if (crewMaxHealth < 0) Debug.LogError("deadByCrew check can't be done if both crewMaxHealth<0 and crewHealth<0");
		}

		fsmVars.GetFsmInt("crewHealth").Value = crewHealth;
		fsmVars.GetFsmInt("crewHealthCrewCount").Value = crewCount;
		fsmVars.GetFsmBool("crewHealthNoKill").Value = crewHealthNoKill.Value;
		// "<default>" marks None so the panel can fall back to each crewmember's own message.
		fsmVars.GetFsmString("crewDeathMessage").Value = crewDeathMessage.IsNone ? "<default>" : crewDeathMessage.Value;

		fsmVars.GetFsmInt("crewMaxHealth").Value = crewMaxHealth;

		int crewDelta = ParseIntExpr(CrewCount.Value, null);
		// Example: 3 controllable crew and CrewCount "-3" sets dead. With 0 controllable crew, a
		// delta of 0 also sets it.
		if (-crewDelta >= pd.ControllableCrewCount) dead = true;

		fsmVars.GetFsmBool("dead by crew").Value = dead;
		fsmVars.GetFsmInt("crew").Value = crewDelta;
		fsmVars.GetFsmArray("crewmemberPool").CopyValues(crewmemberPool);
		fsmVars.GetFsmString("crewNameOverride").Value = crewNameOverride.Value;
		fsmVars.GetFsmString("crewDescriptionOverride").Value = crewDescriptionOverride.Value;

		int moduleCount = ParseIntExpr(ModuleCount.Value, null);
		// Modules are instantiated here, parented under PlayerDatas when it exists, at most
		// moduleCount of them, drawing from modulePool.
		var newModules = InstantiateFromPool.DoIt<ShipModule>(System.Array.ConvertAll(modulePool.Values, p => (GameObject)p),
			modulePoolAllowDuplicates.Value, PlayerDatas.Instance != null ? PlayerDatas.Instance.transform : null, moduleCount);
		foreach (ShipModule m in newModules)
		{
			// Moved far from the scene at x=10000 and given inherited ownership.
			m.transform.position = new Vector3(10000, 0, 0);
			m.Ownership.SetOwner(Ownership.Owner.Inherit);
		}
		// Invalidates the module cache only when something was created, so cached queries see the
		// new modules.
		if (newModules.Count > 0) PerFrameCache.InvalidateModuleCache();

		fsmVars.GetFsmFloat("module dmg percent min").Value = moduleDmgPercentMin.Value;
		fsmVars.GetFsmFloat("module dmg percent max").Value = moduleDmgPercentMax.Value;

		fsmVars.GetFsmBool("dontDoLargeBg").Value = dontDoLargeBg.Value;

		fsmVars.GetFsmBool("crewDidntDie").Value = crewDidntDie.Value;

		fsmVars.GetFsmArray("choiceTexts").Values = choiceTexts.stringValues;

		// noPopup reaches the panel as its "tutorial mode" variable.
		fsmVars.GetFsmBool("tutorial mode").Value = noPopup.Value;

		fsmVars.GetFsmString("reason to display").Value = reasonToDisplay.Value;

		// The returned context is updated each frame and closed in OnExit.
		audioCtx = AudioPlayWithFade.Enter(this.Fsm.GameObject, audioClip.Value as AudioClip, audioNoFade.Value);
	}

	public override void OnExit()
	{
		// Cleared on every exit, so the flag only carries from one panel update to the next within
		// this state.
		resourcesGiven = false;

		// The lock is released only when Start ran; otherwise it belongs to another popup.
		if (started) SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);

		// Called even when Start never ran, in which case audioCtx is whatever was last assigned.
		AudioPlayWithFade.Exit(audioCtx);

		var poi = POI.Current;
		if (poi != null)
		{
			// Each override is applied only when it is not None, and only inside a POI.
			if (!newName2.IsNone) poi.Name2 = newName2.Value;
			if (!newName3.IsNone) poi.Name3 = newName3.Value;
			if (!newSectorText.IsNone) poi.sectorText = newSectorText.Value;
		}

		SOLRETOR.UI.TimePanelControls.ControlsDisabled = false;
		// Destroys the panel only when this action created it in Start.
		if (started) DestroyIfPresent.Do<PlayMakerFSM>(SOLRETOR.UI.UISkin.Instance.resultsPrefab);
	}

	public override void OnUpdate()
	{
		// Keeps retrying the lock every frame; nothing below runs until Start has built the panel.
		if (!started)
		{
			if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) Start();
			else return;
		}

		// Copies the panel's flag back every frame so the static value stays current for the next
		// ResultsPanel.
		resourcesGiven = fsm.FsmVariables.GetFsmBool("resources given").Value;
		AudioPlayWithFade.Update(audioCtx);
		// The action waits here until the panel FSM reaches a finished state.
		if (!fsm.Fsm.Finished) return;

		if (choiceEvents.Length == 0)
		{
			Fsm.Event(finishedEvent);
		}
		else
		{
			int choiceResult = fsm.FsmVariables.GetFsmInt("choiceResult").Value;
			// Out-of-range results fall to the nearest event: -1 picks the first, 5 with three
			// events picks the third.
			Fsm.Event(choiceEvents[Mathf.Clamp(choiceResult, 0, choiceEvents.Length - 1)]);
		}

		Finish();
	}

	/// <summary>
	/// A very simple parser. Format: exactValue,minAndMax..orMaxValue,max.
	/// valueForMaxKeyword is called when "max" is parsed. It must return max value. If null then "max" is
	/// treated as zero.
	/// </summary>
	public static int ParseIntExpr(string str, Func<int> valueForMaxKeyword, bool throwExceptionOnError = false)
	{
		// Null or empty text quietly counts as 0, with no error logged.
		if (string.IsNullOrEmpty(str)) return 0;

		var parts = str.Split(',');
		// Picks one comma-separated alternative at random; "10, -10..20, max" yields one of its
		// three parts.
		string part = parts[SolretorRandom.Range(0, parts.Length)].Trim();
		var minMax = part.Split(new string[] {".."}, StringSplitOptions.None);
		if (minMax.Length == 1)
		{
			// With a null provider "max" fails TryParse below and ends in the error path.
			if (part == "max" && valueForMaxKeyword != null) return valueForMaxKeyword();
			int exactValue;
			if (int.TryParse(part, out exactValue)) return exactValue;
		}
		else
		{
			int min, max;
			// More than one "..", as in "1..2..3", or a non-number on either side fails the parse.
			if (minMax.Length == 2 && int.TryParse(minMax[0], out min) && int.TryParse(minMax[1], out max))
			{
				// Swapping lets reversed ranges such as "20..-10" work.
				if (min > max)
				{
					int swap = min;
					min = max;
					max = swap;
				}
				// Adding 1 makes max reachable, for example "3..4" yields 3 or 4.
				return SolretorRandom.Range(min, max + 1);
			}
		}

		var msg = "Failed to parse int expression \"" + str + "\". Returning 0";
		// Callers choose between an exception and the default of logging the error and returning
		// 0.
		if (throwExceptionOnError) throw new Exception(msg);
		Debug.LogError(msg);
		return 0;
	}
}

}
