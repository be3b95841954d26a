using SOLRETOR;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UiTests : GameTest
    {
        [Fact]
        public void ButtonFxTracksTheToggleAndPlaysTheClick()
        {
            var audio = new GameObject("Audio");
            audio.AddComponent<AudioSource>();
            var manager = audio.AddComponent<SolretorAudioManager>();
            manager.defaultButtonClick = new AudioClip { length = 1f };

            var go = new GameObject("Toggle");
            var animator = go.AddComponent<Animator>();
            var toggle = go.AddComponent<Toggle>();
            go.AddComponent<ButtonFx>().toggleIsOnAnimatorParameter = "on";

            toggle.isOn = true;

            Assert.True(animator.GetBool("on"));
            Assert.True(audio.GetComponent<AudioSource>().isPlaying);
            Assert.Empty(errors);
        }
    }
}
