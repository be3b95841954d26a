/*
 * Shows the crew memorial popup and sends the player's choice back to this FSM as an event. Only
 * one popup may hold the shared UI lock, so the action tries to take the lock on entering and
 * keeps retrying each frame until it gets it. Once locked, Start fills the popup FSM's variables
 * and begins the audio. OnUpdate then waits for that FSM to finish and maps its result to an
 * event. OnExit undoes only what Start did: it frees the lock, ends the audio and removes the
 * popup.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [Tooltip("Shows popup listing dead crew")]
    public class CrewMemorialPanel : FsmStateAction
    {
        /// <summary>
        /// A random pick from the pool takes precedence, and the single picture below is the
        /// fallback passed to Pool.TakeRandomItem.
        /// </summary>
        [Tooltip("If set and has items, then a random picture is taken from pool (inside a POI the same random item index is used every time)")]
        [ObjectType(typeof(SpritePool))]
        public FsmObject picturePool; // SpritePool

        [Tooltip("If picturePool was not set or was empty, then this is used")]
        [ObjectType(typeof(Sprite))]
        public FsmObject picture; // UnityEngine.Sprite

        [ObjectType(typeof(AudioClip)), Tooltip("Optionally play a 'one shot' AudioClip. NOTE: Volume cannot be adjusted while playing a 'one shot' AudioClip.")]
        public FsmObject audioClip; // UnityEngine.AudioClip
        public FsmBool audioNoFade;


        [Tooltip("If set then picture won't be stretched, darkened and put on background too")]
        public FsmBool dontDoLargeBg;

        [Tooltip("Popup title")]
        public FsmString title;

        [Tooltip("If set and has items, then a random text is taken from here (inside a POI the same random item index is used every time)")]
        [ObjectType(typeof(StringPool))]
        [Localized]
        public FsmObject textPool; // StringPool

        [Tooltip("If textPool was not set or was empty, then this is used")]
        [UIHint(UIHint.TextArea)]
        [Localized]
        public string text;

        /// <summary>
        /// Button labels, copied as they are into the popup's own choiceTexts array.
        /// </summary>
        [ArrayEditor(VariableType.String, "Text")]
        [Localized]
        public FsmArray choiceTexts;

        /// <summary>
        /// Indexed by the popup's choiceResult, which is clamped into range. It may be empty, in
        /// which case the action just finishes.
        /// </summary>
        public FsmEvent[] choiceEvents;


        // Private
        PlayMakerFSM fsm = null;
        /// <summary>
        /// Handle returned by AudioPlayWithFade.Enter. Update and Exit need the same handle.
        /// </summary>
        AudioPlayWithFade.Ctx audioCtx = null;
        /// <summary>
        /// True only while this action holds the UI lock. OnUpdate uses it to know whether to keep
        /// retrying the lock, and OnExit uses it to avoid freeing a lock held by someone else.
        /// </summary>
        bool started = false;

        public override void OnEnter()
        {
            // Reset before trying the lock, so a failed attempt leaves the action in retry mode.
            started = false;
            if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent))
                this.Start();
        }

        void Start() {
            started = true;

            // Reuses or instantiates the popup from the UI skin's prefab. OnExit destroys it
            // through the same prefab reference.
            fsm = CreateIfNeeded.Do<PlayMakerFSM>(SOLRETOR.UI.UISkin.Instance.crewMemorialPrefab);
            FsmVariables vars = fsm.FsmVariables;
            vars.GetFsmString("title").Value = this.title.Value;
            vars.GetFsmObject("picture").Value = Pool<Sprite>.TakeRandomItem(this.picturePool.Value as SpritePool, this.picture.Value as Sprite);
            // The picked text, whether from the pool or the fallback, is localized after
            // selection, so pool entries are localization keys.
            vars.GetFsmString("text").Value = Localization.TT(Pool<string>.TakeRandomItem(this.textPool.Value as StringPool, this.text));
            vars.GetFsmBool("dontDoLargeBg").Value = this.dontDoLargeBg.Value;
            vars.GetFsmArray("choiceTexts").Values = this.choiceTexts.stringValues;

            audioCtx = AudioPlayWithFade.Enter(Fsm.GameObject, this.audioClip.Value as AudioClip, audioNoFade.Value);
        }

        public override void OnExit()
        {
            if (!started)
                return;
            started = false;
            SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);
            AudioPlayWithFade.Exit(audioCtx);
            DestroyIfPresent.Do<PlayMakerFSM>(SOLRETOR.UI.UISkin.Instance.crewMemorialPrefab);
        }

        public override void OnUpdate()
        {
            if (!started) {
                if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent))
                    this.Start();
                else
                    return;
            }
            AudioPlayWithFade.Update(audioCtx);

            // The popup signals that it was dismissed by finishing its own FSM.
            if (fsm.Fsm.Finished)
            {
                if (choiceEvents.Length > 0) {
                    int choice = fsm.FsmVariables.GetFsmInt("choiceResult").Value;
                    // The index is clamped so an out-of-range result still fires an event. For
                    // example, with 3 events a result of 5 picks index 2 and a result of -1 picks
                    // index 0.
                    Fsm.Event(choiceEvents[Mathf.Clamp(choice, 0, choiceEvents.Length - 1)]);
                }
                Finish();
            }
        }
    }
}
