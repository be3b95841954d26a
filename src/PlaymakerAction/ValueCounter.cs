/*
 * Animates a float from fromValue to toValue over time inside a PlayMaker state and writes the
 * current value to storeFloat, with a formatted copy in storeString, every frame. OnEnter resets
 * progress and then either finishes at once when the two ends are equal or takes a first step.
 * OnUpdate keeps stepping through Inc until progress reaches 1, when storeDone is set and
 * finishedEvent is sent.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Counts from one value to another with given duration. When done an event is fired. Counting value is stored in formatted string each frame")]
	public class ValueCounter : FsmStateAction
	{
		public override void OnEnter()
		{
			this.storeDone.Value = false;
			this.normalizedValue = 0f;
			// Equal ends need no stepping, so the result is written once and the action ends in
			// the same frame.
			if (Mathf.Approximately(this.fromValue.Value, this.toValue.Value))
			{
				this.storeString.Value = string.Format(this.format.Value, this.fromValue.Value);
				this.storeFloat.Value = this.fromValue.Value;
				this.storeDone.Value = true;
				base.Finish();
				base.Fsm.Event(this.finishedEvent);
				return;
			}
			this.Inc();
		}

		public override void OnUpdate()
		{
			this.Inc();
		}

		private void Inc()
		{
			float seconds;
			// A positive duration wins over speed. Speed is turned into a time span: 0 to 100 at
			// speed 50 gives 2 seconds. With neither set, the span is so long that the value
			// barely moves.
			if (this.duration.Value > 0f)
			{
				seconds = this.duration.Value;
			}
			else if (this.speed.Value > 0f)
			{
				seconds = Mathf.Abs(this.toValue.Value - this.fromValue.Value) / this.speed.Value;
			}
			else
			{
				seconds = 1E+09f;
			}
			float step = (this.realtime.Value ? Time.unscaledDeltaTime : Time.deltaTime) / seconds;
			this.normalizedValue += step;
			// Lerp clamps progress to 0..1, so the last frame lands exactly on toValue even when
			// normalizedValue overshoots 1.
			float current = Mathf.Lerp(this.fromValue.Value, this.toValue.Value, this.normalizedValue);
			this.storeString.Value = string.Format(this.format.Value, current);
			this.storeFloat.Value = current;
			if (this.normalizedValue >= 1f)
			{
				this.storeDone.Value = true;
				base.Finish();
				base.Fsm.Event(this.finishedEvent);
			}
		}

		public FsmFloat fromValue = new FsmFloat
		{
			Value = 0f
		};

		public FsmFloat toValue = new FsmFloat
		{
			Value = 100f
		};

		public FsmBool realtime;

		[Tooltip("How many seconds it should take to animate value. Either duration or speed must be set")]
		public FsmFloat duration = new FsmFloat
		{
			Value = 1f
		};

		[Tooltip("How fast it should animate, +-1 per second. Either duration or speed must be set")]
		public FsmFloat speed = new FsmFloat
		{
			Value = 0f
		};

		public FsmString format = new FsmString
		{
			Value = "{0}"
		};

		[UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public FsmString storeString;

		[UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public FsmFloat storeFloat;

		[UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public FsmBool storeDone;

		public FsmEvent finishedEvent;

		private float normalizedValue;
	}
}
