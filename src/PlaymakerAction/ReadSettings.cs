/*
 * Copies current game settings into FSM variables, either once on enter or on every update when
 * everyFrame is set, so the variables track changes made while the state is active. Any output
 * left as None in the editor is skipped, so a state can read only the settings it needs.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class ReadSettings : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmFloat storeMusicVolume;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeSfxVolume;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeUiVolume;

        [UIHint(UIHint.Variable)]
        public FsmColor storeUiColor;

        [UIHint(UIHint.Variable)]
        public FsmFloat storePanKeySensitivity;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeCameraSmoothing;

        [UIHint(UIHint.Variable)]
        public FsmInt storeMouseBehaviour;

        [UIHint(UIHint.Variable)]
        public FsmInt storePostProcessing;

        [UIHint(UIHint.Variable)]
        public FsmBool storeShowTips;

        [UIHint(UIHint.Variable)]
        public FsmBool storeShowCrewOutline;

        /// <summary>
        /// When false, the action finishes right after the first copy and no per-update copying
        /// happens.
        /// </summary>
        public bool everyFrame;

        public override void OnEnter()
        {
            DoIt();

            if (!everyFrame) Finish();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            // Volume, colour, camera and mouse values are copied as they stand, with no conversion
            // or range check.
            if (!storeMusicVolume.IsNone) storeMusicVolume.Value = Settings.MusicVolume;
            if (!storeSfxVolume.IsNone) storeSfxVolume.Value = Settings.SfxVolume;
            if (!storeUiVolume.IsNone) storeUiVolume.Value = Settings.UiVolume;
            if (!storeUiColor.IsNone) storeUiColor.Value = Settings.UiColor;
            if (!storePanKeySensitivity.IsNone) storePanKeySensitivity.Value = Settings.PanKeySensitivity;
            if (!storeCameraSmoothing.IsNone) storeCameraSmoothing.Value = Settings.CameraSmoothing;
            if (!storeMouseBehaviour.IsNone) storeMouseBehaviour.Value = Settings.MouseBehaviour;
            if (!storeShowTips.IsNone) storeShowTips.Value = Settings.ShowTips;
            if (!storeShowCrewOutline.IsNone) storeShowCrewOutline.Value = Settings.ShowCrewOutline;
        }
    }
}
