/*
 * Sets the game's own time scale from an FSM float, edited with a 0 to 4 slider, and finishes at
 * once.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Use it instead of ScaleTime in this project")]
	public class SolretorScaleTime : FsmStateAction
	{
		[RequiredField]
		[HasFloatSlider(0f, 4f)]
		[Tooltip("Scales time: 1 = normal, 0.5 = half speed, 2 = double speed.")]
		public FsmFloat timeScale;

		public override void OnEnter()
		{
			// Writes SolretorTime, not Unity's Time.timeScale, and does not clamp the value.
			SolretorTime.timeScale = timeScale.Value;
			Finish();
		}
	}
}
