/*
 * Keeps the popup toggle buttons in step with hotkeys and with the panels and views that are
 * actually open. Each frame, Update either flips a toggle on its hotkey or resets it to the real
 * state. Unity's Toggle invokes onValueChanged when isOn changes, so both paths land in the
 * matching handler, which opens or closes its panel only when the request differs from what is
 * showing. Listeners are added in OnEnable and removed in OnDisable, which also set and clear the
 * static Instance. Update also greys out and switches off toggles the world rules disable, and
 * picks which warp button and warning group to show.
 */
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace SOLRETOR.UI
{
    public class PopupControls : MonoBehaviour 
    {
        public Toggle sosToggle;
        public Toggle exteriorToggle;
        public Toggle quickSelectToggle;
        public Toggle statsToggle;
        public Toggle storageToggle;
        public Toggle intviewToggle;
        public Toggle starmapToggle;
        public Toggle powerToggle;
        public GameObject powerViewActiveGroup;
        public GameObject warpSECTOR;
        public GameObject warpESCAPE;
        public GameObject advisePlayerToWarpGroup;

        /// <summary>
        /// Null while no instance is enabled.
        /// </summary>
        public static PopupControls Instance { get; private set; }
        public static bool PowerManagementMode 
        { 
            // False when no PopupControls is enabled, so the power lines stay hidden then.
            get { return Instance != null && Instance.powerToggle.isOn; }
        }

        private void OnEnable() 
        {
            Instance= this;
            sosToggle.onValueChanged.AddListener(SosToggleChanged);
            exteriorToggle.onValueChanged.AddListener(ExteriorToggleChanged);
            quickSelectToggle.onValueChanged.AddListener(QuickSelectToggleChanged);
            statsToggle.onValueChanged.AddListener(StatsToggleChanged);
            storageToggle.onValueChanged.AddListener(StorageToggleChanged);
            intviewToggle.onValueChanged.AddListener(IntviewToggleChanged);
            powerToggle.onValueChanged.AddListener(PowerToggleChanged);
        }

        private void OnDisable()
        {
            sosToggle.onValueChanged.RemoveListener(SosToggleChanged);
            exteriorToggle.onValueChanged.RemoveListener(ExteriorToggleChanged);
            quickSelectToggle.onValueChanged.RemoveListener(QuickSelectToggleChanged);
            statsToggle.onValueChanged.RemoveListener(StatsToggleChanged);
            storageToggle.onValueChanged.RemoveListener(StorageToggleChanged);
            intviewToggle.onValueChanged.RemoveListener(IntviewToggleChanged);
            powerToggle.onValueChanged.RemoveListener(PowerToggleChanged);
            Instance= null;
        }

        private void Update() {
            Ship flagship= PerFrameCache.FindFlagship(Ownership.Owner.Me);
            HandleToggle(sosToggle, KeyAction.SOS_toggle_flip, KeyAction.SOS_toggle_flipAlt, SOSBeacon.Instance != null);
            HandleToggle(exteriorToggle, KeyAction.EXTERIOR_toggle_flip, KeyAction.EXTERIOR_toggle_flipAlt, flagship != null && flagship.showExterior);
            HandleToggle(quickSelectToggle, KeyAction.QS_toggle_flip, KeyAction.QS_toggle_flipAlt, QuickSelectPanel.Instance != null);
            HandleToggle(statsToggle, KeyAction.STATS_toggle_flip, KeyAction.STATS_toggle_flipAlt, PlayerStatsUI.Instance != null);
            HandleToggle(storageToggle, KeyAction.CARGO_toggle_flip, KeyAction.CARGO_toggle_flipAlt, StoragePanel.Instance != null);
            // The power toggle is compared with itself, so only its hotkey changes it here.
            HandleToggle(powerToggle, KeyAction.POWER_toggle_flip, KeyAction.POWER_toggle_flipAlt, powerToggle.isOn);

            // View switching and view resyncing are skipped entirely while game button input is
            // disabled.
            if (!SelectionManager.GameButtonInputDisabled) {
                if (KeyBindingManager.GetKeyUp(KeyAction.SHIP_open, KeyAction.SHIP_openAlt)) {
                    intviewToggle.isOn= true;
                }
                if (KeyBindingManager.GetKeyUp(KeyAction.STARMAP_open, KeyAction.STARMAP_openAlt)) {
                    starmapToggle.isOn= true;
                }
                // Swaps between the ship's internal view and the starmap; does nothing when
                // neither toggle is on.
                if (KeyBindingManager.GetKeyUp(KeyAction.SHIP_toggle_flip, KeyAction.SHIP_toggle_flipAlt)) {
                    if (intviewToggle.isOn) {
                        starmapToggle.isOn= true;
                    } else if (starmapToggle.isOn) {
                        intviewToggle.isOn= true;
                    }
                }

                // Resyncs the two view toggles with whether an IntviewCamera exists.
                bool isIntView= IntviewCamera.Instance != null;
                if (intviewToggle.isOn != isIntView) {
                    if (isIntView) {
                        intviewToggle.isOn= true;
                    } else {
                        starmapToggle.isOn= true;
                    }
                }
            }

            // Runs after the hotkey handling, so a disabled toggle is forced off even if a hotkey
            // just turned it on.
            UpdateToggleInteractable(sosToggle, !WorldRules.Impermanent.sosDisabled);
            UpdateToggleInteractable(storageToggle, !WorldRules.Impermanent.StorageDisabled);

            UpdatePowerViewActiveGroup(powerToggle.isOn);

            // With enemy ships present, the ESCAPE warp button replaces the SECTOR one; the advice
            // group also needs the low-health warning.
            bool advisePlayerToWarp= WarningsVisualizer.EnemyShipsPresentWarning;
            if (warpSECTOR.activeSelf != !advisePlayerToWarp) {
                warpSECTOR.SetActive(!advisePlayerToWarp);
            }
            if (warpESCAPE.activeSelf != advisePlayerToWarp) {
                warpESCAPE.SetActive(advisePlayerToWarp);
            }
            bool showAdviseToWarp= WarningsVisualizer.LowHealthWarning && advisePlayerToWarp;
            if (advisePlayerToWarpGroup.activeSelf != showAdviseToWarp) {
                advisePlayerToWarpGroup.SetActive(showAdviseToWarp);
            }
        }

        /// <summary>
        /// Turning the beacon on first closes the sector map and switches the player panel to the
        /// starmap view.
        /// </summary>
        private void SosToggleChanged(bool shouldShow) {
            bool isShowing= SOSBeacon.Instance != null;
            if (isShowing != shouldShow) {
                if (shouldShow) {
                    SectorMapPanelUI.Close();
                    PlayerPanel playerPanel= PlayerPanel.Instance;
                    if (playerPanel != null) { playerPanel.OpenStarmapView(); }
                    SOSBeacon.On();
                } else {
                    SOSBeacon.Off();
                }
            }
        }

        /// <summary>
        /// Applies only to the player's flagship; when there is none, nothing changes.
        /// </summary>
        private void ExteriorToggleChanged(bool shouldShow) {
            Ship playerShip= PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (playerShip != null) {
                playerShip.showExterior= shouldShow;
                if (shouldShow) { 
                    SectorMapPanelUI.Close();
                    SwitchView.Do(SwitchView.View.InternalView);
                }
            }
        }

        private void QuickSelectToggleChanged(bool shouldShow) {
            bool isShowing= QuickSelectPanel.Instance != null;
            if (isShowing != shouldShow) {
                if (shouldShow) {
                    SectorMapPanelUI.Close();
                    QuickSelectPanel.Open();
                } else {
                    QuickSelectPanel.Close();
                }
            }
        }

        private void StatsToggleChanged(bool shouldShow) {
            bool isShowing= PlayerStatsUI.Instance != null;
            if (isShowing != shouldShow) {
                if (shouldShow) {
                    SectorMapPanelUI.Close();
                    PlayerStatsUI.Open();
                } else {
                    PlayerStatsUI.Close();
                }
            }
        }

        private void StorageToggleChanged(bool shouldShow) {
            bool isShowing= StoragePanel.Instance != null;
            if (isShowing != shouldShow) {
                if (shouldShow) {
                    // If the storage panel refuses to open, the toggle is put back off. That fires
                    // this handler again with false, which does nothing because no panel is
                    // showing.
                    if (StoragePanel.Open()) {
                        SectorMapPanelUI.Close();
                    } else {
                        storageToggle.isOn= false;
                    }
                } else {
                    StoragePanel.Close();
                }
            }
        }


        private void IntviewToggleChanged(bool shouldShow) {
            bool isShowing= IntviewCamera.Instance != null;
            PlayerPanel playerPanel= PlayerPanel.Instance;
            // Needs a PlayerPanel; without one the toggle is left as it is, and a later Update may
            // resync it from IntviewCamera.
            if (isShowing != shouldShow && playerPanel != null) {
                SectorMapPanelUI.Close();
                if (shouldShow) {
                    playerPanel.OpenInternalView();
                } else {
                    playerPanel.OpenStarmapView();
                }
            }
        }

        private void PowerToggleChanged(bool shouldShow) {
            if (shouldShow) {
                // ensure InternalView is active for proper positioning of power managment lines
                SectorMapPanelUI.Close();
                SwitchView.Do(SwitchView.View.InternalView);
            }
            // The darkening object belongs to the internal view camera and is only touched when
            // that camera exists.
            if (IntviewCamera.Instance != null && IntviewCamera.Instance.powerManagementDarkeningGo.activeSelf != shouldShow) {
                IntviewCamera.Instance.powerManagementDarkeningGo.SetActive(shouldShow);
            }

            UpdatePowerViewActiveGroup(shouldShow);
        }

        private void UpdatePowerViewActiveGroup(bool shouldShow) {
            if (powerViewActiveGroup != null && powerViewActiveGroup.activeSelf != shouldShow) {
                powerViewActiveGroup.SetActive(shouldShow);
            }
        }

        /// <summary>
        /// A hotkey release flips the toggle; otherwise the toggle is pulled to isShowing, the real
        /// state of what it controls.
        /// </summary>
        private static void HandleToggle(Toggle toggle, KeyAction hotkey, KeyAction altHotkey, bool isShowing) {
            if (KeyBindingManager.GetKeyUp(hotkey, altHotkey)) {
                toggle.isOn= !toggle.isOn;
            } else if (toggle.isOn != isShowing) {
                toggle.isOn= isShowing;
            }
        }

        /// <summary>
        /// Assigns interactable only on change; a toggle that cannot be interacted with is forced
        /// off, which fires its handler with false.
        /// </summary>
        private static void UpdateToggleInteractable(Toggle toggle, bool interactable) {
            if (toggle.interactable != interactable) {
                toggle.interactable= interactable;
            }
            if (!toggle.interactable && toggle.isOn) {
                toggle.isOn= false;
            }
        }
    }
}
