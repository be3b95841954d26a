/*
 * Scrolls the main texture offset of the renderer's shared material by xSpeed and ySpeed per
 * second of game time, keeping each component in 0..1 by subtracting its floor; every renderer
 * sharing that material scrolls with it.
 */
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(Renderer))]
	public class AnimateTextureOffset : MonoBehaviourExtended
	{
		public float xSpeed = 1;
		public float ySpeed;
		Material cachedMaterial;

		void Update()
		{
			if (cachedMaterial == null)
			{
				var rnd = GetComponent<Renderer>();
				cachedMaterial = rnd.sharedMaterial;
			}

			if (cachedMaterial != null)
			{
				var x = -(Time.time * xSpeed);
				var y = -(Time.time * ySpeed);
				cachedMaterial.mainTextureOffset = new Vector2(x - Mathf.Floor(x), y - Mathf.Floor(y));
			}
		}
	}
}
