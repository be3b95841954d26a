/*
 * Each frame resizes the attached camera's pixel rectangle to the screen-space bounds of a UI
 * RectTransform, so the camera draws only inside that UI area.
 */
using UnityEngine;

namespace SOLRETOR
{	
	[RequireComponent(typeof(Camera))]
	public class FitViewportToRect : MonoBehaviourExtended 
	{
		public RectTransform sourceRect;
		public bool keepUpside = true;
		
		Vector3[] corners = new Vector3[4];
		Canvas canvas;
		
		void Start()
		{
			Fit();
		}
		
		void Update()
		{
			Fit();
		}
		
		void Fit()
		{
			Camera cam = GetCachedComponent<Camera>();
			if(sourceRect == null || cam == null) { return; }
			
			// Find root Canvas of sourceRect automatically
			if(canvas == null || !sourceRect.IsChildOf(canvas.transform))
			{
				canvas = sourceRect.GetComponentInParent<Canvas>();
			}
			if(canvas == null) { return; }

			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0
			// and 2 are the rectangle's minimum and maximum.
			sourceRect.GetWorldCorners(corners);
			
			Vector2 min, max;
			
			switch(canvas.renderMode)
			{
				// Use canvas's worldCamera to convert position to screen position
				case RenderMode.ScreenSpaceCamera:
					min = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[0]);
					max = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[2]);
				break;
					// Use world position as screen position directly
				case RenderMode.ScreenSpaceOverlay:
					min = corners[0];
					max = corners[2];
				break;
				
				// Any other render mode, such as world space, throws.
				default:
					throw new System.Exception("This script doesn't work with canvas render mode: " + canvas.renderMode);
			}
			
			// Turn min/max into viewport rect
			Rect r = cam.pixelRect;
			r.x = min.x;
			r.y = min.y;
			r.width = max.x - min.x;
			r.height = max.y - min.y;
			cam.pixelRect = r;
			
			// Resets rotation to identity every frame while set.
			if(keepUpside)
				transform.rotation = Quaternion.identity;
		}
    }
}
