// Stand-in for UnityEngine and UnityEngine.Audio (Unity engine): AudioSource, AudioClip and AudioMixer; nothing is heard.
using UnityEngine.Audio;

namespace UnityEngine
{
	/// <summary>A clip of a given length in seconds; a blank placeholder lasts 0 s.</summary>
	public class AudioClip : Object
	{
		public float length;
	}

	/// <summary>
	/// Plays silently: isPlaying stays true for the clip's length at its pitch, in unscaled time
	/// (for ever while a looping clip plays), for Play and PlayOneShot alike.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float pitch = 1f;

		[SerializeField] float m_Volume = 1f;
		[System.NonSerialized] bool looping;
		[System.NonSerialized] float playingUntil;

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public bool isPlaying
		{
			get { return looping || Time.unscaledTime < playingUntil; }
		}

		public void Play()
		{
			Stop();
			if (clip == null)
				return;
			looping = loop;
			playingUntil = Time.unscaledTime + Duration(clip);
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null)
				playingUntil = Mathf.Max(playingUntil, Time.unscaledTime + Duration(clip));
		}

		public void Stop()
		{
			looping = false;
			playingUntil = 0f;
		}

		float Duration(AudioClip c)
		{
			return pitch == 0f ? float.PositiveInfinity : c.length / Mathf.Abs(pitch);
		}
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Exposed parameters would only change what is heard, so they are not kept.</summary>
	public class AudioMixer : Object
	{
		public bool SetFloat(string name, float value)
		{
			return true;
		}
	}
}
