/*
 * Draws a circle outline of the given radius around the transform every frame, made of stepCount
 * straight segments passed to LineDrawer.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
	public class DrawCircle : MonoBehaviour
	{
		private const int MIN_STEPS = 8;
		private const int MAX_STEPS = 128;

		[Layer]
		public int layer = 0;

		public Color color = Color.white;

		public float radius = 1;

		[Range(MIN_STEPS, MAX_STEPS)]
		public int stepCount = 32;
        	
		private void Update()
		{
			stepCount = Mathf.Clamp(stepCount, MIN_STEPS, MAX_STEPS);
			// E.g. 32 steps gives 11.25 degrees per segment. Angle 0 is straight up (sin 0, cos 0
			// = 1).
			float inc = 360 / (float)stepCount;

			Vector2 selfPos = transform.position;
			Vector2 lastPos = new Vector2(Mathf.Sin(0), Mathf.Cos(0)) * radius + selfPos;
			// The 360.0001 bound absorbs float drift from repeated addition, so the closing
			// segment back to the top is still drawn.
			for (float a = inc; a < 360.0001f; a += inc)
			{
				Vector2 prevPos = lastPos;
				lastPos = new Vector2(Mathf.Sin(a * Mathf.Deg2Rad), Mathf.Cos(a * Mathf.Deg2Rad)) * radius + selfPos;

				LineDrawer.DrawThisFrame(prevPos, lastPos, color, layer);
			}
		}
    }
}
