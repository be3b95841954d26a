/*
 * Fades the alpha of any Text, Image and SpriteRenderer on this object along a curve sampled at
 * timer / duration, advancing the timer by scaled or unscaled frame time. PlayOneShot restarts the
 * timer and disables the component once duration is passed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
	public class AnimateSpriteAlpha : MonoBehaviourExtended
	{
		public AnimationCurve alpha = AnimationCurve.Linear(0, 1, 1, 1);
		public bool randomizeStart;
		public bool realTime;
		public float duration = 1;
		float timer = 0;
		bool isOneShot;

		public Text Text { get { return GetCachedComponent<Text>(); } }
		public Image Image { get { return GetCachedComponent<Image>(); } }
		public SpriteRenderer SpriteRenderer { get { return GetCachedComponent<SpriteRenderer>(); } }

		void OnEnable()
		{
			timer = randomizeStart ? SolretorRandom.Range(0f, duration) : 0;
			UpdateColor();
		}

		void Update()
		{
			UpdateColor();
		}

		void UpdateColor()
		{
			// A non-positive duration would divide by zero, so the colours stay untouched.
			if (duration <= 0)
				return;

			var image = Image;
			var sprite = SpriteRenderer;
			var text = Text;
			if (image)
			{
				var tmp = image.color;
				tmp.a = alpha.Evaluate(timer / duration);
				image.color = tmp;
			}

			if (sprite)
			{
				var tmp = sprite.color;
				tmp.a = alpha.Evaluate(timer / duration);
				sprite.color = tmp;
			}

			if (text)
			{
				var tmp = text.color;
				tmp.a = alpha.Evaluate(timer / duration);
				text.color = tmp;
			}
			timer += realTime ? Time.unscaledDeltaTime : Time.deltaTime;
			if (isOneShot && timer > duration)
			{
				enabled = false;
				isOneShot = false;
			}
		}

		public void PlayOneShot()
		{
			isOneShot = true;
			// Setting enabled on a component that is already active fires no OnEnable, so it is
			// called directly to restart the timer.
			if (enabled)
				OnEnable();
			enabled = true;
		}

		public float GetInitialAlpha()
		{
			return alpha.Evaluate(0);
		}
	}
}
