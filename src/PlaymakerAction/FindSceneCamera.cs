/*
 * Resolves the chosen SceneCamera value through PerFrameCache and writes both its Camera and its
 * GameObject to the output variables, once or every frame. When no controller is found, both
 * outputs are set to null so no stale camera remains. No events are sent.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {

  [ActionCategory("SOLRETOR"), Tooltip("...")]
  public class FindSceneCamera : FsmStateAction {

    [RequiredField]
    [ObjectType(typeof(SceneCamera))]
    public FsmEnum sceneCamera;

    [ObjectType(typeof(Camera))]
    public FsmObject storeCamera;

    public FsmGameObject storeCameraGo;

    public bool everyFrame;

    public override void OnEnter() {
      DoIt();
      if (!everyFrame) {
        Finish();
      }
    }

    public override void OnUpdate() {
      DoIt();
    }

    private void DoIt() {
      CameraController cam = PerFrameCache.FindSceneCamera((SceneCamera)sceneCamera.Value);
      if (cam != null) {
        storeCamera.Value = cam.targetCamera;
        storeCameraGo.Value = cam.gameObject;
      } else {
        storeCamera.Value = null;
        storeCameraGo.Value = null;
      }
    }
  }
}
