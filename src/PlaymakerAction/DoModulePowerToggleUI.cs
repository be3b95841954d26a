/*
 * A PlayMaker action that keeps a Toggle and a module's turnedOn flag in step, in both directions.
 * It also flips the toggle on a power hotkey and colors an icon by the module's power state. The
 * owner target is looked up again on every call rather than cached, while the toggle is cached in
 * OnEnter and used until OnExit.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DoModulePowerToggleUI : FsmStateAction
    {
        [RequiredField, CheckForComponent(typeof(ShipModule))]
        public FsmOwnerDefault gameObject;

        [RequiredField, ObjectType(typeof(Toggle))]
        public FsmObject powerOnOffToggle;

        [Tooltip("Icon to be colored according to if toggle is on or off"), RequiredField,
         ObjectType(typeof(Image))]
        public FsmObject powerIcon;
        private Toggle toggle;

        public override void OnEnter()
        {
            toggle = powerOnOffToggle.Value as Toggle;
            toggle.onValueChanged.AddListener(ToggleChanged);
            // Passing false pulls the module's state into the toggle; only ToggleChanged passes
            // true and pushes the toggle into the module.
            DoIt(false);
        }

        public override void OnUpdate()
        {
            // The hotkey is handled before the refresh, so a flip made here is colored in the same
            // frame.
            InputCheck();
            DoIt(false);
        }

        public override void OnExit()
        {
            toggle.onValueChanged.RemoveListener(ToggleChanged);
        }

        /// <summary>
        /// Setting isOn, whether by hotkey or by DoIt syncing it, fires this listener. The
        /// DoIt(false) sync only writes back the value it just read from the module.
        /// </summary>
        private void ToggleChanged(bool newValue)
        {
            DoIt(true);
        }

        private void InputCheck()
        {
            if (KeyBindingManager.GetKeyUp(KeyAction.PowerToggle, KeyAction.PowerToggleAlt))
            {
                GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
                ShipModule module = go == null ? null : go.GetComponent<ShipModule>();

                // Uses the same rules as the toggle's interactable state: the module uses power
                // switching, is unpacked, and belongs to the local player.
                if (module != null && toggle != null && module.UsesTurnedOn
                    && !module.IsPacked && module.Ownership.GetOwner() == Ownership.Owner.Me)
                {
                    // Writes turnedOn only indirectly, through onValueChanged and ToggleChanged.
                    toggle.isOn = !toggle.isOn;
                }
            }
        }

        /// <summary>
        /// Icon color: the UI color when packed; otherwise red when the toggle is off, green when
        /// it is on with enough power, and the UI color when it is on without enough power.
        /// </summary>
        private void DoIt(bool toggleChanged)
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            ShipModule module = go == null ? null : go.GetComponent<ShipModule>();

            if (module == null || toggle == null)
            {
                return;
            }

            bool usesTurnedOn = module.UsesTurnedOn;
            if (toggle.gameObject.activeSelf != usesTurnedOn)
            {
                toggle.gameObject.SetActive(usesTurnedOn);
            }

            if (usesTurnedOn)
            {
                toggle.interactable = !module.IsPacked
                                      && module.Ownership.GetOwner() == Ownership.Owner.Me;

                if (!toggleChanged)
                {
                    if (toggle.isOn != module.turnedOn)
                    {
                        toggle.isOn = module.turnedOn;
                    }
                }
                else
                {
                    module.turnedOn = toggle.isOn;
                }
            }

            (powerIcon.Value as Image).color = module.IsPacked
                ? Settings.UiColor
                : !toggle.isOn
                    ? new Color(1, 0, 0)
                    : module.EnoughPower
                        ? new Color(0, 1, 0)
                        : Settings.UiColor;
        }
    }
}
