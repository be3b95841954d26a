/*
 * Plays music by sending named events to a PlayMaker state machine on the same object, and exposes
 * the enabled instance as a static singleton. Every frame it sets the mixer's music level from the
 * settings volume, lowered while a choice or result panel exists.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class MusicPlayer : MonoBehaviourExtended
	{
		private PlayMakerFSM Fsm { get => this.GetCachedComponent<PlayMakerFSM>(); }

		public static MusicPlayer Instance { get; private set; }

		[Tooltip("How much music volume is reduced when in popup (unless it's custom music). Left - music is silenced, Right - full volume. Unit is dB")]
		[Range(-80f, 0f)]
		public float musicVolumeWhilePopup = -12f;

		void Update()
		{
			var audioMixer = Settings.MainAudioMixer;
			if(audioMixer == null) return;

			// base music volume
			float vol = Settings.MusicVolume;

			// policeman or new quest dialog
			bool shouldPlayMusicVolumeReduction = UI.ChoicePanelUI.Instance != null || UI.ResultPanelUI.Instance != null;
			// The popup offset is added in dB, so a base of -5 with the default -12 gives -17. The
			// offset is skipped while the state machine is in its custom-music state.
			if(shouldPlayMusicVolumeReduction && !IsPlayingCustomMusic) vol += musicVolumeWhilePopup;

			// done
			audioMixer.SetFloat("musicVolume", vol);
		}

		public void PlayTitleMusic()
		{
			Fsm.SendEvent("play title music");
		}

		public void PlayGameMusic()
		{
			Fsm.SendEvent("play game music");
		}

		public void PlayBattleMusic()
		{
			Fsm.SendEvent("play battle music");
		}

		public void PlayCustomMusic(AudioClip clip)
		{
			// The clip is stored in the machine's "music" variable before the event is sent, so
			// the custom-music state can read it.
			Fsm.FsmVariables.GetFsmObject("music").Value = clip;
			Fsm.SendEvent("play custom music");
		}

		public bool IsPlayingCustomMusic => Fsm.ActiveStateName == "Play custom music";

		void OnEnable()
		{
			Instance = this;
		}

		void OnDisable()
		{
			Instance = null;
		}
	}
}
