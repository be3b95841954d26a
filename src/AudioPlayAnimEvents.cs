/*
 * Plays audio clips from animation events. It keeps the AudioSource pitch equal to the game time
 * scale while the Animator runs in normal update mode, and at 1 in any other mode.
 */
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(AudioSource))]
	public class AudioPlayAnimEvents : MonoBehaviourExtended
	{
		AudioSource AudioSource { get { return GetCachedComponent<AudioSource>(); } }
		Animator Animator { get { return GetCachedComponent<Animator>(); } }

		public void AudioPlayOneShot(AudioClip clip)
		{
			AudioSource.PlayOneShot(clip);
			AdjustPitch();
		}

		void Update()
		{
			AdjustPitch();
		}

		void AdjustPitch()
		{
			if (Animator.updateMode == AnimatorUpdateMode.Normal)
			{
				// The pitch is checked every frame but written only when it differs.
				if (AudioSource.pitch != SolretorTime.timeScale)
					AudioSource.pitch = SolretorTime.timeScale;
			}
			else
			{
				if (AudioSource.pitch != 1)
					AudioSource.pitch = 1;
			}
		}
	}
}
