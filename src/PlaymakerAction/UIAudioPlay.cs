/*
 * Plays the chosen audio clip once as a UI sound through the game's audio manager and finishes
 * straight away. When no audio manager instance exists, nothing is played.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory ("SOLRETOR")]
[Tooltip ("...")]
public class UIAudioPlay : FsmStateAction
{
    [RequiredField]
    [ObjectType (typeof (AudioClip))]
    public FsmObject audioClip;

    public override void OnEnter ()
    {
        DoIt();

        Finish ();
    }

    private void DoIt()
    {
        var audioManager=SolretorAudioManager.Instance;
        if (audioManager!=null) {
            audioManager.PlayUiSound (audioClip.Value as AudioClip);
        }
    }
}
}
