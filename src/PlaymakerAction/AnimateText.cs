/*
 * Reveals a string in a UI Text one character at a time, driven by a timer that OnEnter resets and
 * each update advances by scaled or unscaled delta time. While revealing, markup is stripped and
 * the shown prefix is padded with non-breaking spaces up to the end of the current word. Once
 * every character is shown, the full original text (markup included) is set, doneEvent is sent and
 * the action finishes. OnExit also writes the full text, so leaving the state early still shows it
 * complete.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Animates text each frame and it's stored in storeAnimatedText. Once done, this action will Finish")]
	public class AnimateText : FsmStateAction
	{
		[RequiredField]
		public FsmString text;
		[RequiredField]
		[ObjectType( typeof( Text ) )]
		public FsmObject targetUiText;
		public FsmEvent doneEvent;
		public bool realTime = false;

		private Text uiText;
		private string textWithoutMarkup;
		private float timer;
		private int prevCharsToShow;

		public override void OnEnter()
		{
			uiText = targetUiText.Value as Text;
			textWithoutMarkup = SolretorUtil.RemoveMarkup( text.Value );
			timer = 0;
			prevCharsToShow = 0;

			DoIt();
		}

		public override void OnUpdate()
		{
			DoIt();
		}

		public override void OnExit()
		{
			uiText.text = text.Value;
		}

		private void DoIt()
		{
			var settings = VisualSettings.Instance;
			var charTime = (settings != null) ? settings.animationCharTime : 0.05f;
			// The character count is elapsed time divided by the per-character time, rounded: at
			// 0.05 s per character, 0.12 s shows 2. A non-positive character time shows everything
			// at once.
			var numCharsToShow = (charTime > 0) ? Mathf.RoundToInt( timer / charTime ) : textWithoutMarkup.Length;

			if( numCharsToShow < textWithoutMarkup.Length )
			{
				var audio = SolretorAudioManager.Instance;
				// The typing sound plays at most once per frame, only when the count has grown,
				// and only if the next character to appear is a letter or digit.
				if( settings != null && audio != null && audio.textTypeCharEffect != null && numCharsToShow > prevCharsToShow )
				{
					if( char.IsLetterOrDigit( textWithoutMarkup[numCharsToShow] ) )
					{
						audio.PlayUiHoverSound( audio.textTypeCharEffect );
					}
					prevCharsToShow = numCharsToShow;
				}

				// Pads to the end of the word in progress, e.g. 'Hello world' with 2 shown becomes
				// 'He' plus three non-breaking spaces. This reserves the full word's width while
				// it fills in.
				var numExtraSpaces = numCharsToShow;
				for( ; numExtraSpaces < textWithoutMarkup.Length && !char.IsWhiteSpace( textWithoutMarkup[numExtraSpaces] ); ++numExtraSpaces ) ;
				uiText.text = textWithoutMarkup.Substring( 0, numCharsToShow ).PadRight( numExtraSpaces, '\u00A0' );
			}
			else
			{
				uiText.text = text.Value;
				Fsm.Event( doneEvent );
				Finish();
			}

			timer += realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		}
	}
}
