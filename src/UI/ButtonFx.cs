/*
 * Plays UI sounds for a Button, Toggle or SolretorDropdown on the same object, and can mirror a
 * Toggle's state into an Animator bool. OnEnable subscribes to the control's change event and
 * OnDisable removes the same handler, so each enable is paired with a disable. Clicks, toggle
 * changes and dropdown changes all end in OnClick, which plays the assigned clip or the audio
 * manager's default. Hover sounds play through the pointer-enter callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SOLRETOR.UI {
// Assumes button is a child of an Animator component to allow fade in/out button visual effects
public class ButtonFx : MonoBehaviourExtended, IPointerEnterHandler {
  private UnityEngine.UI.Selectable Selectable { get { return GetCachedComponent<UnityEngine.UI.Selectable>(true, false); } }
  private Animator Animator { get { return GetCachedComponent<Animator>(true, false); } }

  [Tooltip("If set then play this clip on click, otherwise SolretorAudioManager.defaultButtonClick is played")]
  public AudioClip click;

  [Tooltip("If set then play this clip on hover, otherwise SolretorAudioManager.defaultButtonHover is played")]
  public AudioClip hover;

  [Tooltip("Optional Animator bool parameter name that will track Toggle.isOn value")]
  public string toggleIsOnAnimatorParameter;

  void OnEnable() {
    var o = Selectable;
    if (o is Button) {
      (o as Button).onClick.AddListener(OnClick);
    } else if (o is Toggle) {
      var t = (o as Toggle);
      t.onValueChanged.AddListener(OnToggleChanged);
      // Syncs the Animator with the current isOn at enable time, since the listener only fires on
      // later changes.
      UpdateToggleAnimator(t.isOn);
    } else if (o is SolretorDropdown) {
      (o as SolretorDropdown).onValueChanged.AddListener(OnDropdownChanged);
    } else {
      Debug.LogError(o + " is not a Button, Toggle or SolretorDropdown. Can't attach SFX");
    }
  }

  void OnDisable() {
    var o = Selectable;
    if (o is Button) {
      (o as Button).onClick.RemoveListener(OnClick);
    } else if (o is Toggle) {
      (o as Toggle).onValueChanged.RemoveListener(OnToggleChanged);
    } else if (o is SolretorDropdown) {
      (o as SolretorDropdown).onValueChanged.RemoveListener(OnDropdownChanged);
    }
  }

  void OnToggleChanged(bool newValue) {
    UpdateToggleAnimator(newValue);
    OnClick();
  }

  void OnDropdownChanged(int newValue) {
    OnClick();
  }

  void OnClick() {
    var m = SolretorAudioManager.Instance;
    if (m != null) {
      m.PlayUiSound(click != null ? click : m.defaultButtonClick);
    }
  }

  public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData) {
    // play pointer hover sfx only on interactable buttons!
    var sel = Selectable;
    // A missing Selectable still plays the hover sound; only a present but non-interactable one
    // suppresses it.
    if (sel != null && !sel.interactable) return;

    var m = SolretorAudioManager.Instance;
    if (m != null) {
      m.PlayUiHoverSound(hover != null ? hover : m.defaultButtonHover);
    }
  }

  void UpdateToggleAnimator(bool isOn) {
    if (!string.IsNullOrEmpty(toggleIsOnAnimatorParameter)) {
      var anim = Animator;
      // An empty parameter name turns this feature off, and the comparison means SetBool runs only
      // when the value actually changes.
      if (anim != null && anim.GetBool(toggleIsOnAnimatorParameter) != isOn) {
        anim.SetBool(toggleIsOnAnimatorParameter, isOn);
      }
    }
  }
}

}
