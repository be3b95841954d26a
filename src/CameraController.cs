/*
 * Top-down orthographic camera controller that keeps a target position and a target zoom (the
 * orthographic size) and moves the real camera toward them after rendering. Each frame, Update
 * builds the targets from a tracked object or from player input, clamps them with LimitViewArea
 * and applies wheel zoom. OnPostRender, called directly or relayed by CameraControllerCamera, then
 * snaps or smoothly lerps the camera toward those targets. With objectTrackingStack, the
 * free-camera targets are saved when tracking starts and restored once when it ends.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace SOLRETOR {
// Simple Camera controller work work from a top down view
public class CameraController : MonoBehaviour {
  [Tooltip("If set then global AudioListener position will be linked to this camera")]
  public bool grabAudioListener;

  public Camera targetCamera;
  public Transform objectToTrack;
  public bool instantTracking;
  public bool instantZooming;
  public bool objectTrackingStack;
  public float objectTrackingFixedZoom;

  public float zoomMin = 2.0f;
  public float zoomMax = 20.0f;

  public bool panOnMouseDrag = true;
  public float mouseDragOverdrive = 10f;

  public bool panOnScreenEdge = true;
  public float screenEdgeSize = 10f;
  public float screenEdgeSensitivity = 10f;

  public bool panOnWASD = true;
  public float panKeySensitivity = 10f;

  public bool zoomOnMouseWheel = true;
  public float mouseWheelSensitity = 10f;

  public float cameraSmoothing = 0.15f;

  public Vector3 targetPosition; // read-only
  public float targetZoom; // read-only

  Vector2 lastMouseScreenPos;
  bool lastObjectToTrackNotNull;

  Vector3 storedTargetPosition;
  float storedTargetZoom;

  public void ApplySettings() {
    panKeySensitivity = Settings.PanKeySensitivity;
    cameraSmoothing = Settings.CameraSmoothing;

    var pps = GetComponentsInChildren<CameraPostProcessing>(true);
    foreach (var pp in pps) pp.ApplySettings();
  }

  void Start() {
    ApplySettings();
  }

  /// <summary>
  /// With forceUpdate, Update runs at once so the targets follow the new object this frame. With
  /// instantTracking the camera's x and y are also moved immediately, while its z is kept.
  /// </summary>
  public void SetObjectToTrack(Transform obj, bool forceUpdate) {
    objectToTrack = obj;
    if (forceUpdate) {
      Update();
      if (objectToTrack != null && instantTracking) {
        var pos = transform.position;
        pos.x = targetPosition.x;
        pos.y = targetPosition.y;
        transform.position = pos;
      }
    }
  }

  protected virtual void Update() {
    // Mouse position as a fraction of the screen, 0 to 1 on each axis, so the deltas and edge
    // checks below do not depend on resolution.
    var mouseScreenPos = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
    var mouseDelta = mouseScreenPos - lastMouseScreenPos;

    if (objectToTrack != null) {
      // When entering object tracking mode, store the current position to be restored when we exit object tracking
      if (objectTrackingStack && !lastObjectToTrackNotNull) {
        storedTargetPosition = targetPosition;
        storedTargetZoom = targetZoom;
      }

      targetPosition.x = objectToTrack.position.x;
      targetPosition.y = objectToTrack.position.y;
    } else {
      // Recover stored position only once after exiting object tracking mode
      if (objectTrackingStack && lastObjectToTrackNotNull) {
        targetPosition = storedTargetPosition;
        targetZoom = storedTargetZoom;
      }

      if (panOnMouseDrag && Input.GetMouseButton(2)) {
        // Pan the camera on MMB.
        // We don't want to move the camera around when you are dragging the build menu around
        if (mouseDelta.x != 0 || mouseDelta.y != 0) { // don't call the costly PlaymakerAction.ActionChooserUiBlock.CheckIsOverUI(...) if there is no need to
          if (!SOLRETOR.PlaymakerAction.ActionChooserUiBlock.CheckIsOverUI(Input.mousePosition)) {
            // A full-screen drag moves the view about one view height plus the overdrive
            // percentage. For example, orthographic size 5 and overdrive 10 give 5 * 2 * 1.1 = 11
            // units vertically, and x is scaled further by the aspect ratio.
            float overdriveMul = targetCamera.orthographicSize * 2.0f * (1f + mouseDragOverdrive * 0.01f);
            targetPosition.x -= mouseDelta.x * overdriveMul * targetCamera.aspect;
            targetPosition.y -= mouseDelta.y * overdriveMul;
          }
        }
      }

      if (panOnScreenEdge) {
        // Pan the camera when the mouse is at the screen boundary
        float panAmountScreen = screenEdgeSensitivity * Time.unscaledDeltaTime * targetCamera.orthographicSize;
        if (mouseScreenPos.y < screenEdgeSize * 0.01f) {
          targetPosition.y -= panAmountScreen;
        }
        if (mouseScreenPos.x < screenEdgeSize * 0.01f) {
          targetPosition.x -= panAmountScreen;
        }
        if (mouseScreenPos.y > 1.0f - screenEdgeSize * 0.01f) {
          targetPosition.y += panAmountScreen;
        }
        if (mouseScreenPos.x > 1.0f - screenEdgeSize * 0.01f) {
          targetPosition.x += panAmountScreen;
        }
      }

      if (!SelectionManager.GameButtonInputDisabled && panOnWASD) {
        float panAmountWsad = panKeySensitivity * Time.unscaledDeltaTime * targetCamera.orthographicSize;
        // simulate arrow behavior
        if (KeyBindingManager.GetKey(KeyAction.PanUp, KeyAction.PanUpAlt)) {
          targetPosition.y += panAmountWsad;
        }
        if (KeyBindingManager.GetKey(KeyAction.PanLeft, KeyAction.PanLeftAlt)) {
          targetPosition.x -= panAmountWsad;
        }
        if (KeyBindingManager.GetKey(KeyAction.PanDown, KeyAction.PanDownAlt)) {
          targetPosition.y -= panAmountWsad;
        }
        if (KeyBindingManager.GetKey(KeyAction.PanRight, KeyAction.PanRightAlt)) {
          targetPosition.x += panAmountWsad;
        }
      }
    }

    targetPosition = LimitViewArea(targetPosition);

    if (objectToTrack != null && objectTrackingFixedZoom > 0) {
      // fixed zoom when object tracking
      targetZoom = objectTrackingFixedZoom;
    } else if (zoomOnMouseWheel) {
      // Scrolling up shrinks the orthographic size, which zooms in. The step is proportional to
      // the current size: one notch at sensitivity 10 and size 10 changes it by 1, and the result
      // is then clamped to the range zoomMin to zoomMax.
      float diff = Input.mouseScrollDelta.y * mouseWheelSensitity * targetCamera.orthographicSize * 0.01f;
      if (diff != 0f && !SOLRETOR.PlaymakerAction.ActionChooserUiBlock.CheckIsOverUI(Input.mousePosition)) {
        targetZoom = Mathf.Clamp(targetZoom - diff, zoomMin, zoomMax);
      }
    }

    if (grabAudioListener) {
      var m = SolretorAudioManager.Instance;
      if (m != null) {
        m.transform.position = transform.position;
      }
    }

    lastMouseScreenPos = mouseScreenPos;
    lastObjectToTrackNotNull = objectToTrack != null;
  }

  /// <summary>
  /// A zero in either component turns off limiting in LimitViewArea. Subclasses can override this
  /// to supply an area.
  /// </summary>
  public virtual Vector2 CurrentViewLimits { get { return new Vector2(0f, 0f); } }

  public void OnPostRender() {
    if (objectToTrack != null && instantTracking) {
      var pos = transform.position;
      pos.x = targetPosition.x;
      pos.y = targetPosition.y;
      SetCameraPanAndZoom(pos, targetZoom);
    } else
    if (!instantZooming) {
      // The lerp factor is frame time divided by the clamped smoothing. At 0.15 and a 0.016 s
      // frame, the camera closes about 11% of the gap each frame. Frames longer than the smoothing
      // snap the camera, because Lerp clamps the factor to 1.
      float clClmp = Mathf.Clamp(cameraSmoothing, 0.001f, 0.999f);
      SetCameraPanAndZoom(
        Vector3.Lerp(transform.position, targetPosition, Time.unscaledDeltaTime / clClmp),
        Mathf.Lerp(targetCamera.orthographicSize, targetZoom, Time.unscaledDeltaTime / clClmp));
    } else {
      SetCameraPanAndZoom(targetPosition, targetZoom);
    }
  }

  /// <summary>
  /// Only the target's x and y change. With noSmoothing the camera jumps to newPos at once,
  /// including its z.
  /// </summary>
  public void SetTargetPosition(Vector3 newPos, bool noSmoothing = false) {
    targetPosition.x = newPos.x;
    targetPosition.y = newPos.y;
    if (noSmoothing) {
      transform.position = newPos;
    }
  }

  public void SetTargetZoom(float newOrthoSize, bool noSmoothing = false) {
    targetZoom = newOrthoSize;
    if (noSmoothing) {
      targetCamera.orthographicSize = newOrthoSize;
    }
  }

  void SetCameraPanAndZoom(Vector3 pan, float zoom) {
    transform.position = pan;
    targetCamera.orthographicSize = zoom;
  }

  /// <summary>
  /// viewLimits.x serves as the area's width and viewLimits.y as its height, both centered on the
  /// origin. For example, limits (40, 30), size 5 and aspect 2 give xmargin max(0, 20 - 10) = 10
  /// and ymargin max(0, 15 - 5) = 10. A view larger than the area gets margin 0 and is held at the
  /// center.
  /// </summary>
  Vector3 LimitViewArea(Vector3 camPos) {
    var viewLimits = CurrentViewLimits;
    float minX = viewLimits.x, maxX = viewLimits.y;
    if (minX == 0 || maxX == 0) {
      return camPos;
    }
    float xmargin = Mathf.Max(0, 0.5f * minX - targetCamera.orthographicSize * targetCamera.aspect);
    float ymargin = Mathf.Max(0, 0.5f * maxX - targetCamera.orthographicSize);
    return new Vector3(
      Mathf.Clamp(camPos.x, -xmargin, xmargin),
      Mathf.Clamp(camPos.y, -ymargin, ymargin),
      camPos.z);
  }
}

/// <summary>
/// Relays the camera object's OnPostRender to the controller.
/// </summary>
public class CameraControllerCamera : MonoBehaviour {
  public CameraController cameraController;

  void OnPostRender() {
    cameraController.OnPostRender();
  }
}

}
