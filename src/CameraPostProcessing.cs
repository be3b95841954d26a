/*
 * Keeps the camera's antialiasing and film-grain effects in step with the Settings flags. The
 * settings are applied on enable and whenever CameraController.ApplySettings calls in. Each effect
 * is toggled only when its state differs.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace SOLRETOR {

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(Antialiasing))]
[RequireComponent(typeof(NoiseAndGrain))]
public class CameraPostProcessing : MonoBehaviourExtended {
  private Antialiasing Antialiasing { get { return GetCachedComponent<Antialiasing>(true, false); } }
  private NoiseAndGrain NoiseAndGrain { get { return GetCachedComponent<NoiseAndGrain>(true, false); } }

  void OnEnable() {
    ApplySettings();
  }

  public void ApplySettings() {
    var aa = Antialiasing;
    if (aa != null && aa.enabled != Settings.AntiAlias) {
      aa.enabled = Settings.AntiAlias;
    }

    var ng = NoiseAndGrain;
    if (ng != null && ng.enabled != Settings.FilmGrain) {
      ng.enabled = Settings.FilmGrain;
    }
  }
}

}
