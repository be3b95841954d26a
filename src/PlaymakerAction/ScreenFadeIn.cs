/*
 * Draws a full-screen black overlay that fades from opaque to clear over the configured fade time,
 * or over 1 second when there are no visual settings, and finishes once that time has passed.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ScreenFadeIn : FsmStateAction
	{
		private static Color color = Color.black;

		private float time;

		private float timer;

		public override void OnEnter()
		{
			time = ((!(VisualSettings.Instance != null)) ? 1 : VisualSettings.Instance.screenFadeTime);
			timer = 0f;
		}

		public override void OnUpdate()
		{
			// Unscaled delta time ignores Unity's time scale.
			timer += Time.unscaledDeltaTime;
			if (timer >= time)
			{
				Finish();
			}
		}

		public override void OnGUI()
		{
			Color color = GUI.color;
			// Opacity is 1 - timer/time, so halfway through a 1 s fade the overlay is half
			// transparent.
			GUI.color = Color.Lerp(Color.clear, ScreenFadeIn.color, 1f - timer / time);
			GUI.DrawTexture(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), ActionHelpers.WhiteTexture);
			GUI.color = color;
		}
	}
}
