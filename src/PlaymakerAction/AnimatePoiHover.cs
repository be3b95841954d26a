/*
 * Temporarily takes over a POI's world-space label. OnEnter sets dontUpdateWorldSpaceUI on the
 * POI, configures the label for marker and length animation, and shows the localized text in the
 * given or default color. OnUpdate counts down the given or default duration, then sends
 * finisedEvent and finishes. OnExit clears the flag and asks the POI to refresh its starmap
 * visuals.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory( "POI" )]
	[Tooltip( "Temporarily overrides POI text shown in starmap and it's animated" )]
	public class AnimatePoiHover : FsmStateAction
	{
		[RequiredField()]
		[CheckForComponent( typeof( POI ) )]
		public FsmOwnerDefault gameObject;
		[Tooltip( "Text to animate in. Elements that are animated: \"...\", \"%\", \"%(0-100)\" \"#\"" )]
		[LocalizedAttribute]
		public FsmString text;
		[Tooltip( "Color of the text. If None then WorldRules.poiHoverAnimateColor is used" )]
		public FsmColor color = new FsmColor() { UseVariable = true };
		[Tooltip( "Seconds to show text. If None then WorldRules.poiHoverAnimateDuration is used" )]
		public FsmFloat duration = new FsmFloat() { UseVariable = true };
		[Tooltip( "Fired when duration is over" )]
		public FsmEvent finisedEvent;

		private POI poi;
		private float countdownTimer = 0;

		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget( gameObject );
			poi = go.GetComponent<POI>();
			if( poi == null ) { Debug.LogError( "No POI component on " + go ); }
			// The same countdown value also sets percentMarkerDuration below, so a percent marker
			// animates over the whole display time.
			countdownTimer = !duration.IsNone ? duration.Value : WorldRules.GetAnimatePoiHoverDuration();

			poi.dontUpdateWorldSpaceUI = true;
			var ui = poi.WorldSpaceUIText;
			ui.color = !color.IsNone ? color.Value : WorldRules.GetAnimatePoiHoverColor();
			ui.animateMarkers = true;
			ui.animateLength = true;
			ui.percentMarkerDuration = countdownTimer;
			ui.Text = Localization.TT( text.Value );
		}

		public override void OnExit()
		{
			if( poi != null )
			{
				poi.dontUpdateWorldSpaceUI = false;
				poi.UpdateStarmapVisuals();
			}
		}

		public override void OnUpdate()
		{
			// The check comes before the decrement, so a duration of 0 fires on the first update,
			// and a duration of 0.5 at 0.2 s per frame fires on the fourth.
			if( countdownTimer <= 0.0f )
			{
				Fsm.Event( finisedEvent );
				Finish();
			}

			countdownTimer -= Time.deltaTime;
		}
	}
}
