/*
 * Shows a modal popup through the choice panel prefab, with a title, a picture, localized text and
 * one OK button. Time is paused and time controls are disabled while it is open. The action first
 * needs the shared UI lock; if another holder has it, OnUpdate keeps retrying and fills the panel
 * only once the lock is taken. When the panel's FSM finishes, okEvent is sent and the action
 * finishes.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("POI")]
[Tooltip("Opens simple popup with picture and text")]
public class LargeTextPanel : FsmStateAction {

[Tooltip("Popup title. If None then current POI name is used or sector name if this LargeTextPanel is in main quest")]
[Localized]
public FsmString title;
[Tooltip("If set and has items, then a random picture is taken from here (inside a POI the same random item index is used every time)")]
[ObjectType(typeof(SpritePool))]
public FsmObject bigPicturePool;
[Tooltip("If picturePool was not set or was empty, then this is used")]
[ObjectType(typeof(Sprite))]
public FsmObject bigPicture;
[ObjectType(typeof(AudioClip))]
[Tooltip("Optionally play a 'one shot' AudioClip. NOTE: Volume cannot be adjusted while playing a 'one shot' AudioClip.")]
public FsmObject audioClip;
public FsmBool audioNoFade;
public FsmBool dontDoLargeBg;
[Localized]
public FsmString okButtonText;
public FsmEvent okEvent;
[Tooltip("If set and has items, then a random text is taken from here (inside a POI the same random item index is used every time)")]
[ObjectType(typeof(StringPool))]
[Localized]
public FsmObject textPool;
[UIHint(UIHint.Comment)]
[Localized]
public string text;
[Tooltip("Markers like {0}, {1}, {2} in text are replaced with corresponding items in replacements array")]
public FsmString[] replacements;

float lastTimeScale;
PlayMakerFSM fsm;
AudioPlayWithFade.Ctx audioCtx;
/// <summary>
/// True once Start has run, meaning this action holds the lock and has paused time; OnUpdate and
/// OnExit both depend on it.
/// </summary>
bool started;

public override void OnEnter() {
  // Reset on each entry, so a re-entered state waits for the lock again.
  started = false;
  SectorMapPanelUI.Close();

  if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) {
    Start();
  }
}

void Start() {
  started = true;

  fsm = CreateIfNeeded.Do(UISkin.Instance.choicePrefab);
  var curPoi = POI.Current;
  fsm.FsmVariables.GetFsmString("title").Value = ChoicePanel.GetTitle(Fsm, title);
  fsm.FsmVariables.GetFsmObject("picture").Value =
      Pool<Sprite>.TakeRandomItem(bigPicturePool.Value as SpritePool, bigPicture.Value as Sprite, curPoi);
  // The chosen text is localized before replacements are applied, so {0}-style markers must
  // survive translation.
  var lstr = Localization.TT(Pool<string>.TakeRandomItem(textPool.Value as StringPool, text, curPoi));
  fsm.FsmVariables.GetFsmString("text").Value = ChoicePanel.MakeReplacements(lstr, replacements);
  fsm.FsmVariables.GetFsmBool("dontDoLargeBg").Value = dontDoLargeBg.Value;
  fsm.FsmVariables.GetFsmArray("choiceTexts").Values = new string[] { okButtonText.Value };

  audioCtx = AudioPlayWithFade.Enter(Fsm.GameObject, audioClip.Value as AudioClip, audioNoFade.Value);

  // The previous time scale is saved before pausing, so OnExit restores it rather than a fixed
  // value.
  lastTimeScale = SolretorTime.timeScale;
  SolretorTime.timeScale = 0;
  TimePanelControls.ControlsDisabled = true;
}

public override void OnUpdate() {
  // While another holder has the lock, the action waits here without playing audio or checking the
  // panel.
  if (!started) {
    if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) {
      Start();
    } else {
      return;
    }
  }

  AudioPlayWithFade.Update(audioCtx);

  // fsm is assigned in Start, which has always run by this point.
  if (fsm.Fsm.Finished) {
    Fsm.Event(okEvent);
    Finish();
  }
}

/// <summary>
/// Does nothing when Start never ran; otherwise it unlocks, releases audio, re-enables controls and
/// restores lastTimeScale.
/// </summary>
public override void OnExit() {
  if (!started) return;
  SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);
  AudioPlayWithFade.Exit(audioCtx);
  TimePanelControls.ControlsDisabled = false;
  SolretorTime.timeScale = lastTimeScale;

  DestroyIfPresent.Do(UISkin.Instance.choicePrefab);
}

}
} // ns
