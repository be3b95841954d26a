/*
 * Shows a modal choice popup built from a shared prefab. It fills the popup FSM's variables with
 * title, picture, text, choice labels and background flag, and pauses game time while the popup is
 * open. Opening needs the shared UI lock; if another component holds it, OnUpdate retries every
 * frame until Start can run. When the popup's own FSM finishes, its choiceResult selects which
 * choiceEvent to send. OnExit releases the lock, restores audio, controls and time scale, removes
 * the popup, and writes any POI lines that are set.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;
	using System.Linq;

	[ActionCategory("POI")]
	[Tooltip("Opens popup with choices")]
	public class ChoicePanel : FsmStateAction
	{
		[Tooltip("If set and has items, then a random element is taken from pool (inside a POI the same random item index is used every time)")]
		[ObjectType(typeof(SpritePool))]
		public FsmObject picturePool;
		[Tooltip("If picturePool was not set or was empty, then this is used")]
		[ObjectType(typeof(Sprite))]
		public FsmObject picture;
		[ObjectType(typeof(AudioClip))]
		[Tooltip("Optionally play a 'one shot' AudioClip. NOTE: Volume cannot be adjusted while playing a 'one shot' AudioClip.")]
		public FsmObject audioClip;
		public FsmBool audioNoFade;
		public FsmBool dontDoLargeBg;
		[Tooltip("Popup title. If None then current POI name is used or sector name if this ChoicePanel is in main quest")]
		[Localized]
		public FsmString title;
		[Tooltip("If set and has items, then a random element is taken from pool (inside a POI the same random item index is used every time)")]
		[ObjectType(typeof(StringPool))]
		[Localized]
		public FsmObject textPool;
		[UIHint(UIHint.Comment)]
		[Localized]
		public string text;
		[Tooltip("Markers like {0}, {1}, {2} in text are replaced with corresponding items in replacements array")]
		public FsmString[] replacements;
		[CompoundArray("Choices", "Text", "Event")]
		[Localized]
		public FsmString[] choiceText = new FsmString[0];
		public FsmEvent[] choiceEvent = new FsmEvent[0];
		[Tooltip("Only available if used in POI. If not None then sets POI second line in starmap")]
		[Localized]
		public FsmString newName2 = new FsmString { UseVariable = true };
		[Tooltip("Only available if used in POI. If not None then sets POI third line in starmap")]
		[Localized]
		public FsmString newName3 = new FsmString { UseVariable = true };
		[Tooltip("Only available if used in POI. If not None then sets POI line shown in sector map")]
		[Localized]
		public FsmString newSectorText = new FsmString { UseVariable = true };

		/// <summary>
		/// Time scale captured just before pausing, and restored in OnExit.
		/// </summary>
		float lastTimeScale;
		PlayMakerFSM fsm;
		AudioPlayWithFade.Ctx audioCtx;
		/// <summary>
		/// True only after the lock was taken and the popup was built. It guards every cleanup step
		/// in OnExit.
		/// </summary>
		bool started = false;

		public override void OnEnter()
		{
			started = false;
			// The sector map panel is closed before the lock attempt, even when the popup then has
			// to wait.
			SOLRETOR.UI.SectorMapPanelUI.Close();
			if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) {
				Start();
			}
		}

		void Start()
		{
			started = true;
			// Reuses an object already found by the prefab's tag, or creates one.
			fsm = CreateIfNeeded.Do(SOLRETOR.UI.UISkin.Instance.choicePrefab);
			fsm.FsmVariables.GetFsmString("title").Value = GetTitle(Fsm, title);
			var poi = POI.Current;
			// The picture and the text each come from a pool, with the single sprite or text field
			// as the fallback. The current POI is passed so that, inside a POI, the same pool
			// index is reused.
			fsm.FsmVariables.GetFsmObject("picture").Value = Pool<Sprite>.TakeRandomItem(picturePool.Value as SpritePool, picture.Value as Sprite, poi);
			// The text is localized before replacements are applied, so {0}-style markers in the
			// translated string are filled in.
			var s = Localization.TT(Pool<string>.TakeRandomItem(textPool.Value as StringPool, text, poi));
			fsm.FsmVariables.GetFsmString("text").Value = MakeReplacements(s, replacements);
			fsm.FsmVariables.GetFsmArray("choiceTexts").Values = choiceText.Select(t => t.Value).ToArray();
			fsm.FsmVariables.GetFsmBool("dontDoLargeBg").Value = dontDoLargeBg.Value;
			audioCtx = AudioPlayWithFade.Enter(Fsm.GameObject, audioClip.Value as AudioClip, audioNoFade.Value);
			lastTimeScale = SolretorTime.timeScale;
			// A scale of 0 pauses game time, and the time panel stays disabled until OnExit.
			SolretorTime.timeScale = 0;
			SOLRETOR.UI.TimePanelControls.ControlsDisabled = true;
		}

		public override void OnUpdate()
		{
			if (!started) {
				if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) {
					Start();
				} else {
					return;
				}
			}
			AudioPlayWithFade.Update(audioCtx);
			if (fsm.Fsm.Finished) {
				int res = fsm.FsmVariables.GetFsmInt("choiceResult").Value;
				// The result is clamped into the array: with 3 events, -1 sends event 0 and 5
				// sends event 2.
				Fsm.Event(choiceEvent[Mathf.Clamp(res, 0, choiceEvent.Length - 1)]);
				Finish();
			}
		}

		public override void OnExit()
		{
			// OnExit runs even if Start never did; the lock, audio, controls and time scale are
			// then left untouched.
			if (started) SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);
			// POI lines are written whether or not the popup ever opened; a field left at None
			// keeps that line unchanged.
			var poi = POI.Current;
			if (poi != null) {
				if (!newName2.IsNone) poi.Name2 = newName2.Value;
				if (!newName3.IsNone) poi.Name3 = newName3.Value;
				if (!newSectorText.IsNone) poi.sectorText = newSectorText.Value;
			}
			if (started) {
				AudioPlayWithFade.Exit(audioCtx);
				SOLRETOR.UI.TimePanelControls.ControlsDisabled = false;
				SolretorTime.timeScale = lastTimeScale;
				DestroyIfPresent.Do(SOLRETOR.UI.UISkin.Instance.choicePrefab);
			}
		}

		/// <summary>
		/// Title precedence: a set title, localized; then the sector name when this FSM's object
		/// has the main quest tag; then the current POI name; otherwise an empty string.
		/// </summary>
		public static string GetTitle(Fsm fsm, FsmString titleVar) {
			if (!titleVar.IsNone) {
				return Localization.TT(titleVar.Value);
			}
			if (fsm.GameObject.CompareTag("Main quest FSM")) {
				var sector = Sector.Instance;
				return sector == null ? string.Empty : sector.DisplayNameLocalized;
			}
			var poi = POI.Current;
			if (poi != null) {
				return poi.DisplayNameLocalized;
			}
			return string.Empty;
		}

		/// <summary>
		/// With no replacements the text is returned as is, so braces stay literal. Otherwise
		/// string.Format fills the markers: "Found {0} crates" with ["3"] gives "Found 3 crates".
		/// </summary>
		public static string MakeReplacements(string text, FsmString[] replacements) {
			if (replacements.Length > 0) {
				var vals = System.Array.ConvertAll(replacements, fsmStr => fsmStr.Value);
				return string.Format(text, vals);
			}
			return text;
		}
	}
}
