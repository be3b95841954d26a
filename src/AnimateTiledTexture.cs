/*
 * Animates a columns by rows sprite sheet: the texture is scaled to one tile, and a coroutine
 * moves the offset to the next tile framesPerSecond times a second.
 */
using System.Collections;
using UnityEngine;

class AnimateTiledTexture : MonoBehaviour
{
	public int columns = 2;
	public int rows = 2;
	public float framesPerSecond = 10;

	int index;
	Renderer r;

	void Start()
	{
		r = GetComponent<Renderer>();

		StartCoroutine(updateTiling());

		var size = new Vector2(1f / columns, 1f / rows);

		r.sharedMaterial.SetTextureScale("_MainTex", size);
	}

	IEnumerator updateTiling()
	{
		while (true)
		{
			index++;
			if (index >= rows * columns)
			{
				index = 0;
			}
			// For a 2 by 2 grid and index 3, the offset is (1.5 - 1, 1 / 2) = (0.5, 0.5).
			var offset = new Vector2((float)index / columns - (index / columns),
				(float)(index / columns) / rows);

			r.material.SetTextureOffset("_MainTex", offset);

			yield return new WaitForSeconds(1 / framesPerSecond);
		}
	}
}
