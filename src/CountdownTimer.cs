/*
 * Frame-time countdown, scaled by a multiplier and clamped at zero.
 */
using UnityEngine;


namespace SOLRETOR {
	public class CountdownTimer
	{
		public float value;


		public CountdownTimer()
		{
		}

		public bool ReachedZero { get { return value <= 0f; } }

		public bool Update (float speedMultiplier = 1f)
		{
			// E.g. value 0.01 with a 0.016 s frame becomes 0, not -0.006.
			value = Mathf.Max(0f, value - Time.deltaTime * speedMultiplier);
			return value <= 0f;
		}

		public void Restart (float newValue)
		{
			value = newValue;
		}
	}

}
