/*
 * Turns the mouse position into a point on the world XY plane seen by a chosen scene camera, and
 * can snap that point to a tagged object near the cursor. OnEnter gathers the objects carrying
 * snapToTag into snapToTargets once. UpdateStoreData then converts the cursor position, scales the
 * pixel snap radius to world units and replaces the point with the first target inside that
 * radius. With everyFrame set, OnUpdate repeats only the conversion and snapping, and reuses the
 * list gathered on entry.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Converts mouse screen position to world position on XY plane")]
	public class GetMouseWorldPosition : FsmStateAction
	{
		[ObjectType(typeof(SceneCamera))]
		public FsmEnum cam;
	    [UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmVector3 storeVector;
		[UIHint(UIHint.Variable)]
		public FsmGameObject storeSnapToPOI;
	    /// <summary>
	    /// Starts in variable mode with no value, which leaves snapping off until a tag is
	    /// supplied.
	    /// </summary>
	    public FsmString snapToTag = new FsmString() {UseVariable = true};
		public FsmFloat snapCircleRadiusPixels = new FsmFloat {Value = 30f};
		public bool everyFrame;

	    /// <summary>
	    /// Filled only in OnEnter, so tagged objects created later are not seen until the state is
	    /// entered again.
	    /// </summary>
	    private List<GameObject> snapToTargets = new List<GameObject>();
		
        public override void Reset()
        {
            storeVector = null;
            snapToTag = new FsmString {UseVariable = true};
	        snapCircleRadiusPixels = new FsmFloat {Value = 30f};
	        everyFrame = false;
        }

        public override void OnEnter()
        {
            CollectSnapToTargets();
            UpdateStoreData();

            if (!everyFrame)
                Finish();
        }

		public override void OnUpdate() 
		{
            UpdateStoreData();
		}

	    private void CollectSnapToTargets()
	    {
	        snapToTargets.Clear();

            // An empty or unset tag leaves the list empty, which turns snapping off.
            if (string.IsNullOrEmpty(snapToTag.Value))
                return;

            GameObject[] found = GameObject.FindGameObjectsWithTag(snapToTag.Value);
            foreach (var go in found)
            {
                snapToTargets.Add(go);
            }
        }

	    private void UpdateStoreData()
	    {
            CameraController cameraController = PerFrameCache.FindSceneCamera((SceneCamera)cam.Value);
            // If no camera is found, both outputs keep their previous values.
            if (cameraController != null && cameraController.targetCamera != null)
            {
                // Converts the pixel radius into world units. Half the view height in world units
                // equals orthographicSize, so 30 px with orthographicSize 10 on a 1080 px screen
                // gives 30*2*10/1080 ≈ 0.56.
                float snapCircleRadius = snapCircleRadiusPixels.Value * 2 * cameraController.targetCamera.orthographicSize / cameraController.targetCamera.pixelHeight;
                GameObject snapToPOI = null;
                // Assigning to a Vector2 drops the z from ScreenToWorldPoint, so the stored point
                // lies on the XY plane with z equal to 0.
                Vector2 pos = cameraController.targetCamera.ScreenToWorldPoint(Input.mousePosition);
                if (!string.IsNullOrEmpty(snapToTag.Value) && snapToTargets != null)
                {
                    foreach (var go in snapToTargets)
                    {
                        // Destroyed targets compare equal to null in Unity and are skipped.
                        if (go != null)
                        {
                            float dist = Vector2.Distance(go.transform.position, pos);
                            // The first target in list order that lies inside the radius wins,
                            // which is not necessarily the nearest one.
                            if (dist < snapCircleRadius)
                            {
                                pos = go.transform.position;
                                snapToPOI = go;
                                break;
                            }
                        }
                    }
                }

                storeVector.Value = pos;
                // Set to null on each call when nothing is in range, so an earlier snap target
                // does not carry over.
                storeSnapToPOI.Value = snapToPOI;
            }
        }
	}
}
