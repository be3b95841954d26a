/*
 * Cycles the colour of a SpriteRenderer, or of an Image when there is no SpriteRenderer, through
 * the full hue circle at fixed saturation and value, one cycle per duration seconds. The hue is
 * the timer plus a random or zero offset, divided by duration and wrapped into 0..1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
	public class AnimateSpriteHue : MonoBehaviour
	{
		[Range(0, 1)]
		public float saturation = 1;
		[Range(0, 1)]
		public float value = 1;
		[Tooltip("Time to animate full hue range in seconds. If 0 then it's not animated")]
		public float duration = 60;
		[Tooltip("If ticked then the animation won't start from start, but from random time")]
		public bool randomizeStart;
		[Tooltip("If ticked then the animation will play regardless of game time scale. Game could be paused, but this animation will play")]
		public bool realTime;
		[Tooltip("If ticked then then all animation with same \"duration\" will play in unison")]
		public bool keepInSync;
		Image image;
		SpriteRenderer spriteRenderer;
		float timerOffset;
		float timer;

		void OnEnable()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			image = spriteRenderer == null ? GetComponent<Image>() : null;

			timerOffset = randomizeStart ? SolretorRandom.Range(0f, duration) : 0;
			timer = 0;
			Update();
		}

		void Update()
		{
			if (duration <= 0)
				return;

			// With keepInSync the timer comes from global time, so components with equal duration
			// and no start offset show the same hue.
			if (keepInSync)
				timer = realTime ? Time.realtimeSinceStartup : Time.time;

			// With duration 60 and 90 seconds elapsed, the hue is 1.5 % 1 = 0.5.
			var hue = ((timer + timerOffset) / duration) % 1;
			var color = Color.HSVToRGB(hue, saturation, value);
			if (spriteRenderer != null)
				spriteRenderer.color = color;
			else if (image != null)
				image.color = color;
			if (!keepInSync)
				timer += realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		}
	}
}
