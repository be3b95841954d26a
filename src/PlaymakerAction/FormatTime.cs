/*
 * PlayMaker action that writes a seconds count as a day, hour, minute and second string into
 * storeString, once on entry or every frame while everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class FormatTime : FsmStateAction
    {
	public FsmInt totalSecondsInt;
	public FsmFloat totalSecondsFloat;
	[RequiredField]
	[UIHint(UIHint.Variable)]
	public FsmString storeString;

        public bool everyFrame;

        public string formatDHMS = "{1:00}:{2:00}:{3:00} day {0}";

        public override void OnEnter()
        {
            DoIt();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
	    float totalSeconds = totalSecondsFloat.Value;
	    // A non-zero integer input overrides the float one; zero falls back to the float.
	    if (totalSecondsInt.Value != 0)
	    {
		totalSeconds = totalSecondsInt.Value;
	    }
            // Example: 90061 seconds gives 1 day, 1 hour, 1 minute and 1 second, which the default
            // format shows as "01:01:01 day 1".
            int days = Mathf.FloorToInt(totalSeconds / 86400f);
            int hours = Mathf.FloorToInt(totalSeconds / 3600f) % 24;
            int minutes = Mathf.FloorToInt(totalSeconds / 60f) % 60;
            int seconds = Mathf.FloorToInt(totalSeconds % 60f);
            storeString.Value = string.Format(formatDHMS, days, hours, minutes, seconds);
        }
    }

}
