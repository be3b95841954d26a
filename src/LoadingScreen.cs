/*
 * Each time it is enabled, loads a randomly numbered sprite from Resources and shows it in the
 * assigned image.
 */
using UnityEngine;

namespace SOLRETOR {
	public class LoadingScreen : MonoBehaviour {

		public UnityEngine.UI.Image image;

		public string resourcesPath = "LoadingScreens/RASC";
		public int minSuffix = 1;
		public int maxSuffix = 8;

		void OnEnable() {
			Reload ();
		}

		public void Reload() {
			// With 1 and 8 the modulo is by 7, giving suffixes 1 through 7; maxSuffix itself is
			// never picked. A missing resource loads as null.
			int var = SolretorRandom.Range (0, 100000) % (maxSuffix - minSuffix) + minSuffix;
			Sprite s = Resources.Load<Sprite> (resourcesPath + var);
			if (this.image != null) {
				this.image.sprite = s;
			}
		}
	}

}
