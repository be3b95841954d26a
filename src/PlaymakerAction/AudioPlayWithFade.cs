/*
 * Plays a one-shot clip on an AudioSource after fading out whatever that source is playing. The
 * static Enter, Update and Exit work on a Ctx and can be used outside this action. Enter either
 * starts the clip at once or marks a fade. Update lowers the volume by unscaled time until it
 * reaches zero, then starts the clip, and reports done once the source stops. Exit starts the clip
 * if the fade was cut short, and starting the clip restores the volume captured at Enter.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory( "POI" )]
	[Tooltip( "Like AudioPlay, but it will fade out currently playing clip and then play given oneShotClip" )]
	public class AudioPlayWithFade : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent( typeof( AudioSource ) )]
		[Tooltip( "The GameObject with an AudioSource component." )]
		public FsmOwnerDefault gameObject;
		[ObjectType( typeof( AudioClip ) )]
		[Tooltip( "Play a 'one shot' AudioClip. Currently playing clip will be faded out" )]
		public FsmObject oneShotClip;
		[Tooltip( "Event to send when the AudioClip finishes playing. If no AudioSource then this is not called at all" )]
		public FsmEvent finishedEvent;

		private Ctx ctx = null;

		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget( gameObject );
			ctx = Enter( go, oneShotClip.Value as AudioClip, false );
			// A null context means there was no target, clip or AudioSource, so the action ends at
			// once.
			if( ctx == null )
			{
				Fsm.Event( finishedEvent );
				Finish();
			}
		}

		public override void OnUpdate()
		{
			if( Update( ctx ) )
			{
				Fsm.Event( finishedEvent );
				Finish();
			}
		}

		public override void OnExit()
		{
			Exit( ctx );
		}

		/// <summary>
		/// Per-play state shared by Enter, Update and Exit. prevClipVolume is the source volume
		/// before fading and is restored when the new clip starts.
		/// </summary>
		public class Ctx
		{
			public AudioSource source;
			public AudioClip oneShotClip;
			public float prevClipVolume;
			public bool fadingOut;
		}

		static public Ctx Enter( GameObject goWithAudioSource, AudioClip oneShotClip, bool noFade )
		{
			if( goWithAudioSource == null || oneShotClip == null )
			{
				return null;
			}

			var source = goWithAudioSource.GetComponent<AudioSource>();
			if( source == null )
			{
				return null;
			}

			var ctx = new Ctx();
			ctx.source = source;
			ctx.oneShotClip = oneShotClip;
			ctx.prevClipVolume = source.volume;

			// With noFade or an idle source, the clip starts immediately and fadingOut stays
			// false.
			if( source.isPlaying && !noFade )
			{
				ctx.fadingOut = true;
			}
			else
			{
				PlayNewClip( ctx );
			}

			return ctx;
		}

		static public bool Update( Ctx ctx )
		{
			if( ctx == null )
			{
				return true;
			}

			if( ctx.fadingOut )
			{
				var audio_ = SolretorAudioManager.Instance;
				var fadeoutDur = audio_ != null ? audio_.audioClipFadeoutDuration : 1;
				// Volume drops by 1 per fadeoutDur seconds of unscaled time, e.g. from 0.5 with a
				// 1 s duration it reaches 0 after 0.5 s. A zero duration leaves the volume
				// unchanged.
				var newVolume = fadeoutDur > 0 ? Mathf.Max( 0, ctx.source.volume - Time.unscaledDeltaTime / fadeoutDur ) : ctx.source.volume;
				ctx.source.volume = newVolume;
				if( newVolume <= 0 )
				{
					ctx.fadingOut = false;
					PlayNewClip( ctx );
				}
			}
			else
			{
				// After the fade, done is reported once the source is no longer playing.
				if( !ctx.source.isPlaying )
				{
					return true;
				}
			}
			return false;
		}

		static public void Exit( Ctx ctx )
		{
			if( ctx == null )
			{
				return;
			}
			// Leaving mid-fade still plays the clip at the restored volume, so the source is not
			// left faded down.
			if( ctx.fadingOut )
			{
				PlayNewClip( ctx );
			}
		}

		static private void PlayNewClip( Ctx ctx )
		{
			// The faded clip is stopped before the volume is reset, so it is not heard again at
			// the restored volume.
			ctx.source.Stop();
			ctx.source.volume = ctx.prevClipVolume;
			ctx.source.clip = ctx.oneShotClip;
			ctx.source.Play();
		}
	}
}
