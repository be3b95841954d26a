/*
 * A PlayMaker state action that runs a ship module's command panel. On entry it finds the
 * ShipModule on the owner target and hooks every button's click to a handler; most handlers only
 * raise an FSM event, but overcharge calls the module directly. DoIt then sets which button groups
 * are shown and which buttons can be clicked from the module's state, either once or every frame.
 * It also polls key bindings so hotkeys run the same handlers as clicks, but only when the
 * matching button is interactable. Listeners added in OnEnter are removed one for one in OnExit,
 * so the two lists must stay matched.
 */
using HutongGames.PlayMaker;
using System.Text;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DoModuleButtonsUI : FsmStateAction
    {
        [RequiredField, CheckForComponent(typeof(ShipModule))]
        public FsmOwnerDefault gameObject;
        
        /// <summary>
        /// When true, the weapon attack/stop, aim toggle, nuke launch, warp open and cryosleep
        /// defreeze buttons are kept non-interactable. Select, store, scrap, move and warp stop are
        /// not affected by it.
        /// </summary>
        public FsmBool isForUI;

        [RequiredField]
        public GameObject buttonsGroup;

        [RequiredField]
        public GameObject overloadGroup;
        public Text overloadText;

        [RequiredField]
        public Button selectSlotButton;
        public FsmEvent selectSlot;

        [RequiredField, CheckForComponent(typeof(HoverableUI))]
        public Button scrapButton;
        [CheckForComponent(typeof(HoverableUI))]
        public Button scrapConfirmButton;
        /// <summary>
        /// Optional. DoIt skips it when null and otherwise shows it exactly when
        /// GetScrapButtonHover reports that resources would be wasted.
        /// </summary>
        public GameObject scrapWastesResourcesWarning;
        public FsmEvent scrap;

        [RequiredField]
        public Button storeButton;
        public FsmEvent store;

        [RequiredField]
        public Button moveButton;
        public FsmEvent move;

        /// <summary>
        /// Shared by the warp open and cryosleep defreeze buttons, and by the ModuleAction hotkey.
        /// </summary>
        public FsmEvent moduleAction;

        /// <summary>
        /// Shared by the weapon attack and nuke launch buttons, and by the Attack hotkey.
        /// </summary>
        public FsmEvent moduleTargetedAction;

        /// <summary>
        /// Shared by the weapon stop and warp stop buttons, and by the ModuleStop hotkey.
        /// </summary>
        public FsmEvent moduleStop;

        [RequiredField]
        public GameObject weaponGroup;

        [RequiredField]
        public Button weaponAttackButton;

        [RequiredField]
        public Button weaponStopButton;

        [RequiredField]
        public Toggle weaponAimToggle;

        [RequiredField]
        public GameObject nukeGroup;

        [RequiredField]
        public Button nukeLaunchButton;

        [RequiredField]
        public GameObject warpGroup;

        [RequiredField]
        public Button warpOpenButton;

        [RequiredField]
        public Button warpStopButton;

        [RequiredField]
        public GameObject cryosleepGroup;

        [RequiredField]
        public Button cryosleepDefreezeButton;

        [RequiredField]
        public Button overchargeButton;

        /// <summary>
        /// When false, the panel is refreshed once in OnEnter and the action finishes, so OnUpdate
        /// and the hotkey polling never run again.
        /// </summary>
        public bool everyFrame;

        /// <summary>
        /// Cached in OnEnter; DoIt rewrites their hoverText on every refresh.
        /// </summary>
        private HoverableUI scrapButtonHover;
        private HoverableUI scrapConfirmButtonHover;

        private ShipModule module;
        /// <summary>
        /// Static, so it is shared by every running instance of this action. Only the first DoIt to
        /// run in a given frame polls hotkeys, so one key release cannot fire on several panels at
        /// once.
        /// </summary>
        private static int lastKeyUpCheckFrame;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // A missing target or component leaves module null; DoIt then finishes the action
            // without touching the UI.
            module = go == null ? null : go.GetComponent<ShipModule>();

            scrapButtonHover = scrapButton.GetComponent<HoverableUI>();
            scrapConfirmButtonHover = scrapConfirmButton.GetComponent<HoverableUI>();
            // Every entry starts the scrap flow unconfirmed, even if the last state exited while
            // waiting for confirmation.
            scrapConfirmButton.gameObject.SetActive(false);
            scrapButton.gameObject.SetActive(true);

            selectSlotButton.onClick.AddListener(SelectSlot);
            scrapButton.onClick.AddListener(Scrap);
            scrapConfirmButton.onClick.AddListener(ScrapConfirm);
            storeButton.onClick.AddListener(StoreModule);
            moveButton.onClick.AddListener(MoveModule);
            weaponAttackButton.onClick.AddListener(ModuleTargetedAction);
            weaponStopButton.onClick.AddListener(ModuleStop);
            nukeLaunchButton.onClick.AddListener(ModuleTargetedAction);
            warpOpenButton.onClick.AddListener(ModuleAction);
            warpStopButton.onClick.AddListener(ModuleStop);
            cryosleepDefreezeButton.onClick.AddListener(ModuleAction);
            overchargeButton.onClick.AddListener(ModuleOvercharge);

            DoIt();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            selectSlotButton.onClick.RemoveListener(SelectSlot);
            scrapButton.onClick.RemoveListener(Scrap);
            scrapConfirmButton.onClick.RemoveListener(ScrapConfirm);
            storeButton.onClick.RemoveListener(StoreModule);
            moveButton.onClick.RemoveListener(MoveModule);
            weaponAttackButton.onClick.RemoveListener(ModuleTargetedAction);
            weaponStopButton.onClick.RemoveListener(ModuleStop);
            nukeLaunchButton.onClick.RemoveListener(ModuleTargetedAction);
            warpOpenButton.onClick.RemoveListener(ModuleAction);
            warpStopButton.onClick.RemoveListener(ModuleStop);
            cryosleepDefreezeButton.onClick.RemoveListener(ModuleAction);
            overchargeButton.onClick.RemoveListener(ModuleOvercharge);
        }

        private void SelectSlot()
        {
            Fsm.Event(selectSlot);
        }

        /// <summary>
        /// First step of a two-click scrap. It only swaps in the confirm button and raises no
        /// event.
        /// </summary>
        private void Scrap()
        {
            scrapButton.gameObject.SetActive(false);
            scrapConfirmButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Second step. It puts the plain scrap button back before raising the event, so the next
        /// module starts unconfirmed.
        /// </summary>
        private void ScrapConfirm()
        {
            scrapConfirmButton.gameObject.SetActive(false);
            scrapButton.gameObject.SetActive(true);
            Fsm.Event(scrap);
        }

        private void StoreModule()
        {
            Fsm.Event(store);
        }

        private void MoveModule()
        {
            Fsm.Event(move);
        }

        private void ModuleAction()
        {
            Fsm.Event(moduleAction);
        }

        private void ModuleTargetedAction()
        {
            Fsm.Event(moduleTargetedAction);
        }

        private void ModuleStop()
        {
            Fsm.Event(moduleStop);
        }

        /// <summary>
        /// Acts on the module directly instead of through the FSM. The null check covers clicks
        /// that arrive when no module was found.
        /// </summary>
        private void ModuleOvercharge()
        {
            if (module != null)
            {
                module.StartOvercharge();
            }
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        private void DoIt()
        {
            if (module == null)
            {
                Finish();
                return;
            }

            Ownership.Owner moduleOwner = module.Ownership.GetOwner();
            bool moduleIsPacked = module.IsPacked;
            bool moduleIsOverloaded = module.IsOverloaded;

            // Each group's SetActive is called only when its state actually changes, which keeps
            // the per-frame refresh from toggling objects that are already correct.
            if (overloadGroup.activeSelf != moduleIsOverloaded)
            {
                overloadGroup.SetActive(moduleIsOverloaded);
            }

            if (moduleIsOverloaded)
            {
                // Shows a fixed enemy-overload message when warp is disabled for the owner;
                // otherwise shows a countdown with one decimal, e.g. an overloadTimer of 4.37
                // reads as 4.4 seconds.
                overloadText.text = WarningsVisualizer.WarpIsDisabledForOwner(moduleOwner)
                    ? Localization.TT("Overloaded by enemy ship")
                    : string.Format(Localization.TT("Disabled because of overload for {0:0.0} seconds"),
                        module.overloadTimer.value);
            }

            // The overload group above is updated for any owner. Everything below, including
            // hotkey polling, only runs when the local player can command the module.
            bool acceptsCommands = module.AcceptsCommandsFrom(Ownership.Owner.Me);

            if (buttonsGroup.activeSelf != acceptsCommands)
            {
                buttonsGroup.SetActive(acceptsCommands);
            }

            if (!acceptsCommands)
            {
                return;
            }

            // A packed module blocks slot selection unless it is in the middle of unpacking.
            selectSlotButton.interactable = !module.IsPacked || module.IsUnpacking;

            // Storing requires all of these: storage is not disabled by world rules, the module is
            // unpacked, it is not itself a Storage module, and the owner has storage room.
            storeButton.interactable = !WorldRules.Impermanent.StorageDisabled
                                       && !module.IsPacked
                                       && module.type != ShipModule.Type.Storage
                                       && StoragePanel.HasRoom(moduleOwner);
            scrapButton.interactable = !WorldRules.Impermanent.scrapDisabled
                                       && module.type != ShipModule.Type.Storage;

            PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);

            bool wastesResources;
            // Both buttons get the same text, so the tooltip stays the same across the confirm
            // step.
            scrapButtonHover.hoverText = GetScrapButtonHover(out wastesResources, module, pd);
            scrapConfirmButtonHover.hoverText = scrapButtonHover.hoverText;

            if (scrapWastesResourcesWarning != null
                && scrapWastesResourcesWarning.activeSelf != wastesResources)
            {
                scrapWastesResourcesWarning.SetActive(wastesResources);
            }

            // The module has a single type, so at most one of the four type groups below is
            // visible.
            bool isWeapon = module.type == ShipModule.Type.Weapon;
            bool isNuke = module.type == ShipModule.Type.Weapon_Nuke;
            bool isWarp = module.type == ShipModule.Type.Warp;
            bool isCryosleep = module.type == ShipModule.Type.Cryosleep;

            if (weaponGroup.activeSelf != isWeapon)
            {
                weaponGroup.SetActive(isWeapon);
            }

            if (isWeapon)
            {
                WeaponModule weapon = module.Weapon;
                weaponAttackButton.interactable = !moduleIsPacked && !isForUI.Value;
                weaponStopButton.interactable = weapon.HasTarget && !moduleIsPacked && !isForUI.Value;
                weaponAimToggle.interactable = !moduleIsPacked && !isForUI.Value;
            }

            if (nukeGroup.activeSelf != isNuke)
            {
                nukeGroup.SetActive(isNuke);
            }

            if (isNuke)
            {
                nukeLaunchButton.interactable = !moduleIsPacked && !isForUI.Value;
            }

            if (warpGroup.activeSelf != isWarp)
            {
                warpGroup.SetActive(isWarp);
            }

            if (isWarp) {
                WarpModule warp = module.Warp;
                warpOpenButton.interactable = !moduleIsPacked && !isForUI.Value;
                // Unlike the other type buttons, warp stop ignores isForUI and packing and depends
                // only on whether the warp can be cancelled.
                warpStopButton.interactable = warp.CancelAvailable;
            }

            if (cryosleepGroup.activeSelf != isCryosleep)
            {
                cryosleepGroup.SetActive(isCryosleep);
            }

            if (isCryosleep)
            {
                cryosleepDefreezeButton.interactable = !moduleIsPacked && !isForUI.Value;
            }

            // The overcharge button is shown when overcharge is possible at all and is clickable
            // only when it is currently available.
            bool overchargeAvailabilityForUi = module.OverchargePossible;
            if (overchargeButton.gameObject.activeSelf != overchargeAvailabilityForUi)
            {
                overchargeButton.gameObject.SetActive(overchargeAvailabilityForUi);
            }

            if (overchargeAvailabilityForUi)
            {
                overchargeButton.interactable = module.OverchargeAvailable;
            }

            // The else-if chain runs at most one hotkey action per frame. Its order sets priority:
            // select slot, move, store, scrap, action, attack, stop, overcharge. Each hotkey is
            // checked against the same interactable state as its button.
            if (lastKeyUpCheckFrame != Time.frameCount)
            {
                if (KeyBindingManager.GetKeyUp(KeyAction.SelectSlotKey, KeyAction.SelectSlotKeyAlt) &&
                    selectSlotButton.interactable)
                {
                    SelectSlot();
                }
                else if (KeyBindingManager.GetKeyUp(KeyAction.Move, KeyAction.MoveAlt) && moveButton.interactable)
                {
                    MoveModule();
                }
                else if (KeyBindingManager.GetKeyUp(KeyAction.ModuleStore, KeyAction.ModuleStoreAlt) &&
                            storeButton.interactable)
                {
                    StoreModule();
                }
                else if (KeyBindingManager.GetKeyUp(KeyAction.ModuleScrap, KeyAction.ModuleScrapAlt) &&
                            scrapButton.interactable)
                {
                    // Mirrors the clicks: the first key press shows the confirm button and the
                    // second press confirms the scrap.
                    if (scrapConfirmButton.isActiveAndEnabled)
                    {
                        ScrapConfirm();
                    }
                    else
                    {
                        Scrap();
                    }
                }
                else if (KeyBindingManager.GetKeyUp(KeyAction.ModuleAction, KeyAction.ModuleActionAlt)
                            && ((isWarp && warpOpenButton.interactable)
                                || (isCryosleep && cryosleepDefreezeButton.interactable)))
                {
                    ModuleAction();
                }
                else if (KeyBindingManager.GetKeyUp(KeyAction.Attack, KeyAction.AttackAlt)
                            && ((isWeapon && weaponAttackButton.interactable)
                                || (isNuke && nukeLaunchButton.interactable)))
                {
                    ModuleTargetedAction();
                }
                else if (KeyBindingManager.GetKeyUp(KeyAction.ModuleStop, KeyAction.ModuleStopAlt)
                            && ((isWeapon && weaponStopButton.interactable)
                                || (isWarp && warpStopButton.interactable)))
                {
                    ModuleStop();
                }
                else if (overchargeAvailabilityForUi
                            && KeyBindingManager.GetKeyUp(KeyAction.ModuleOvercharge, KeyAction.ModuleOverchargeAlt)
                            && overchargeButton.interactable)
                {
                    ModuleOvercharge();
                }

                // Recorded after polling, so other instances that run DoIt later in this frame
                // skip the hotkeys.
                lastKeyUpCheckFrame = Time.frameCount;
            }
        }

        /// <summary>
        /// Static helper that builds the scrap tooltip. It returns an empty string and no waste
        /// when the module or the player data is null.
        /// </summary>
        public static string GetScrapButtonHover(out bool wastesResources, ShipModule module, PlayerData scrapperPd)
        {
            if (module == null || scrapperPd == null)
            {
                wastesResources = false;
                return string.Empty;
            }

            // Each gain is cast to int, which truncates a fractional value toward zero (2.7
            // becomes 2).
            int fuelGet = (int) module.scrapGet.fuel;
            int organicsGet = (int) module.scrapGet.organics;
            int explosivesGet = (int) module.scrapGet.explosives;
            int exoticsGet = (int) module.scrapGet.exotics;
            int syntheticsGet = (int) module.scrapGet.synthetics;
            int metalGet = (int) module.scrapGet.metals;
            int creditGet = (int) module.scrapGet.credits;

            ContainerModule container = module.Container;

            // A container's stored contents are counted on top of the scrap gains. For example,
            // fuelGet 5 plus 10 stored fuel is 15, which is more than 12 free space, so fuel
            // counts as wasted. Credits are never checked for waste.
            bool wastesFuel = fuelGet
                              + (container != null ? container.Fuel : 0)
                              > scrapperPd.Fuel.FreeSpace;
            bool wastesOrganics = organicsGet
                                  + (container != null ? container.Organics : 0)
                                  > scrapperPd.Organics.FreeSpace;
            bool wastesExplosives = explosivesGet
                                    + (container != null ? container.Explosives : 0)
                                    > scrapperPd.Explosives.FreeSpace;
            bool wastesExotics = exoticsGet
                                 + (container != null ? container.Exotics : 0)
                                 > scrapperPd.Exotics.FreeSpace;
            bool wastesSynthetics = syntheticsGet
                                    + (container != null ? container.Synthetics : 0)
                                    > scrapperPd.Synthetics.FreeSpace;
            bool wastesMetals = metalGet
                                + (container != null ? container.Metals : 0)
                                > scrapperPd.Metals.FreeSpace;

            wastesResources = wastesFuel || wastesOrganics || wastesExplosives
                              || wastesExotics || wastesSynthetics || wastesMetals;

            StringBuilder sb = SolretorShared.StringBuilder;
            sb.Append(Localization.TT("Scrap module")).Append('\n');
            // Only non-zero gains are listed, each on its own line. The format "+0;-0" always
            // shows a sign, so 3 prints as "+3" and -2 as "-2".
            if (organicsGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("organics"), organicsGet).Append('\n');
            }

            if (fuelGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("fuel"), fuelGet).Append('\n');
            }

            if (metalGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("metals"), metalGet).Append('\n');
            }

            if (syntheticsGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("synthetics"), syntheticsGet).Append('\n');
            }

            if (explosivesGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("explosives"), explosivesGet).Append('\n');
            }

            if (exoticsGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("exotics"), exoticsGet).Append('\n');
            }

            if (creditGet != 0)
            {
                sb.AppendFormat("{0} {1:+0;-0}", Localization.TT("credits"), creditGet).Append('\n');
            }

            if (wastesResources)
            {
                sb.Append("<color=red>")
                    .Append(Localization.TT("Some resources go to DUMP EXCESS when scrapping"))
                    .Append("</color>\n");
            }

            // Drops the final '\n'. The header line always appends one, so Length is at least 1.
            return sb.ToString(0, sb.Length - 1);
        }
    }
}
