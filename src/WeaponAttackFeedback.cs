/*
 * Plays a one-shot sound for a weapon attack, using a different clip and a hold-fire panel
 * animation when the local player has hold fire on, then destroys itself after destroyDelay.
 */
using UnityEngine;
using SOLRETOR.UI;


namespace SOLRETOR {

	public class WeaponAttackFeedback : MonoBehaviour
	{
		public AudioClip audioClip;
		public AudioClip audioClipWhenHoldFireWasOn;

		public float destroyDelay = 1f;


		public WeaponAttackFeedback()
		{
		}

		private void Start ()
		{
			var d = PerFrameCache.FindPlayerData(Ownership.Owner.Me);

			var audio = (d != null && d.holdFire) ? audioClipWhenHoldFireWasOn : audioClip;
			if (SolretorAudioManager.Instance != null && audio != null) SolretorAudioManager.Instance.PlayUiHoverSound(audio);
			if (d != null && d.holdFire) {
				var panel = QuickSelectPanel.Instance;
				if (panel != null) panel.holdFireAnimator.SetTrigger("target");
			}

			Destroy(gameObject, destroyDelay);
		}
	}

}
