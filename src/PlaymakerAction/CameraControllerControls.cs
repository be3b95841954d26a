/*
 * Lets an FSM state push tracking, zoom and target-position settings into the scene camera picked
 * by the cam enum, on state entry, on exit or both. Each group of settings is applied only when
 * its set flag is ticked, and nothing happens when no camera of that kind is found.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("SOLRETOR")]
	[Tooltip("Makes CameraController controllable from FSM.")]
	public class CameraControllerControls : FsmStateAction
	{
		[ObjectType(typeof(SceneCamera))]
		public FsmEnum cam;
		public bool setObjectToTrack;
		public FsmBool insantTracking;
		public FsmGameObject objectToTrack;
		public bool setZoom;
		public FsmFloat zoomLevel;
		public bool setTargetPos;
		public FsmBool instantSetTargetPos;
		public FsmVector3 targetPos;
		public bool updateControlsOnEnter = true;
		public bool updateControlsOnExit;

		public override void Reset()
		{
			objectToTrack = null;
		}

		public override void OnEnter()
		{
			// Finish is called first, so the action completes in the frame it enters; the controls
			// update below still runs in that same call.
			Finish();
			if (updateControlsOnEnter) UpdateControls();
		}

		public override void OnExit()
		{
			if (updateControlsOnExit) UpdateControls();
		}

		void UpdateControls()
		{
			var cc = PerFrameCache.FindSceneCamera((SceneCamera)cam.Value);
			if (cc == null) {
				return;
			}

			if (setObjectToTrack) {
				// A None or null object clears tracking by writing the field directly, and
				// insantTracking is then left as it was; otherwise the instant flag is written
				// before SetObjectToTrack is called.
				if (objectToTrack.IsNone || objectToTrack.Value == null) {
					cc.objectToTrack = null;
				} else {
					cc.instantTracking = insantTracking.Value;
					cc.SetObjectToTrack(objectToTrack.Value.transform, true);
				}
			}

			if (setZoom) {
				cc.SetTargetZoom(zoomLevel.Value, instantSetTargetPos.Value);
			}

			if (setTargetPos) {
				cc.SetTargetPosition(targetPos.Value, instantSetTargetPos.Value);
			}
		}
	}
}
