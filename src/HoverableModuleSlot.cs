/*
 * Marks module slots while a module is being moved and builds the slot's hover text. Start and
 * every Update call DoIt, which classifies the one selected object through ShouldShowVisu and
 * switches on the matching visualizer, at most one of the three. DoIt also shows an upgrade marker
 * while the warnings visualizer's upgrade control is hovered and some upgrade is allowed and
 * affordable. ShouldShowVisu checks the selection, slot ownership, accepted module types and
 * whether a move is in progress. AlreadyHasModuleInstalled then picks between placing and
 * replacing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR
{
    public class HoverableModuleSlot : Hoverable
    {
        public GameObject canPlaceHereVisualizer;
        public GameObject canPlaceHereLaterVisualizer;
        public GameObject cantPlaceDueToShipDamageVisualizer;
        public GameObject isUpgradable;
        private PlayMakerFSM uiSelectionManager;

        private ModuleSlot ModuleSlot => this.GetCachedComponent<ModuleSlot>(true, false);


        /// <summary>
        /// Adds the description on a new line only when one is set, running it through TT.
        /// </summary>
        public override void UpdateHoverText()
        {
            ModuleSlot moduleSlot = this.ModuleSlot;
            if (moduleSlot == null)
                return;
            StringBuilder stringBuilder = SolretorShared.StringBuilder;
            stringBuilder.Append(moduleSlot.DisplayNameLocalized);
            if (!string.IsNullOrEmpty(moduleSlot.description))
                stringBuilder.Append('\n').Append(TT(moduleSlot.description));
            this.hoverText = stringBuilder.ToString();
        }

        private void Start()
        {
            this.DoIt();
        }

        private void Update()
        {
            this.DoIt();
        }

        private void DoIt()
        {
            // Any state other than exactly one selected object is expected to hide all placement
            // markers.
            GameObject selectedGo = SelectionManager.GetExactlyOneSelectedGo();
            HoverableModuleSlot.Visu visu = this.ShouldShowVisu(selectedGo);
            bool showVisu1 = visu == HoverableModuleSlot.Visu.CanPlaceModule;
            bool showVisu2 = visu == HoverableModuleSlot.Visu.CanReplaceModule;
            bool damageTokens = visu == HoverableModuleSlot.Visu.CantPlaceDueToShipDamage;
            // SetActive is called only on a change. Rotation is reset to identity so the marker
            // stays world-aligned however the slot is rotated.
            if (this.canPlaceHereVisualizer.activeSelf != showVisu1)
            {
                this.canPlaceHereVisualizer.transform.rotation = Quaternion.identity;
                this.canPlaceHereVisualizer.SetActive(showVisu1);
            }
            if (this.canPlaceHereLaterVisualizer.activeSelf != showVisu2)
            {
                this.canPlaceHereLaterVisualizer.transform.rotation = Quaternion.identity;
                this.canPlaceHereLaterVisualizer.SetActive(showVisu2);
            }
            if (this.cantPlaceDueToShipDamageVisualizer.activeSelf != damageTokens)
            {
                this.cantPlaceDueToShipDamageVisualizer.transform.rotation = Quaternion.identity;
                this.cantPlaceDueToShipDamageVisualizer.SetActive(damageTokens);
            }
            ModuleSlot moduleSlot = this.ModuleSlot;
            WarningsVisualizer warningsVisualizer = WarningsVisualizer.Instance;
            bool showUpgradable = false;
            // The upgrade marker is evaluated only while the warnings visualizer's module slot
            // upgrade control is hovered.
            if (moduleSlot != null && warningsVisualizer != null && warningsVisualizer.moduleSlotUpgradesHover.hover)
            {
                PlayerData playerData = PerFrameCache.FindPlayerData(moduleSlot.Ownership.GetOwner());
                // Counts only non-downgrade upgrades the slot can take. With no PlayerData for the
                // owner, the cost check is skipped and any allowed upgrade qualifies.
                if (Array.Exists<ModuleSlot.Upgrade>(moduleSlot.upgrades, u => !u.isDowngrade && moduleSlot.CanUpgradeTo(u) && (playerData == null || (bool) u.cost.CheckHasEnough(playerData, 1f))))
                    showUpgradable = true;
            }
            if (this.isUpgradable.activeSelf != showUpgradable)
                this.isUpgradable.SetActive(showUpgradable);
            if (!showUpgradable)
                return;
            // Reapplied every frame while the marker is shown, not only when it toggles.
            this.isUpgradable.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Returns None unless the selection is a GameObject tagged "Module" with a ShipModule, the
        /// slot is not enemy-owned and the slot accepts that module type.
        /// </summary>
        private HoverableModuleSlot.Visu ShouldShowVisu(object selectedObject)
        {
            GameObject selectedGo = selectedObject as GameObject;
            if (selectedGo == null || !selectedGo.CompareTag("Module"))
                return HoverableModuleSlot.Visu.None;
            ShipModule shipModule = selectedGo.GetComponent<ShipModule>();
            if (shipModule == null)
                return HoverableModuleSlot.Visu.None;
            ModuleSlot moduleSlot = this.ModuleSlot;
            if (moduleSlot.Ownership.GetOwner() == Ownership.Owner.Enemy)
                return HoverableModuleSlot.Visu.None;
            if (!Extensions.Contains<ShipModule.Type>(moduleSlot.acceptedModuleTypes, shipModule.type))
                return HoverableModuleSlot.Visu.None;
            GameObject selectedUiGo = FsmVariables.GlobalVariables.GetFsmGameObject("g selected ui go").Value;
            SelectionManager selectionManager = SelectionManager.Instance;
            UiSelectionManager uiSelectionManagerInstance = UiSelectionManager.Instance;
            // A move is in progress when either selection manager waits for a move target, or the
            // selected UI object is on layer 5 (Unity's built-in UI layer) and tagged as a loot or
            // storage panel element.
            if (selectionManager != null && selectionManager.IsWaitingMovemoduleTarget || uiSelectionManagerInstance != null && uiSelectionManagerInstance.WaitMovemoduleTarget || selectedUiGo != null && selectedUiGo.layer == 5 && (selectedUiGo.CompareTag("Loot panel element") || selectedUiGo.CompareTag("Storage panel element")))
            {
                // Blocking damage takes precedence over both the place and the replace outcomes.
                if (moduleSlot.HasBlockingDamageTokens())
                    return HoverableModuleSlot.Visu.CantPlaceDueToShipDamage;
                return this.AlreadyHasModuleInstalled() ? HoverableModuleSlot.Visu.CanReplaceModule : HoverableModuleSlot.Visu.CanPlaceModule;
            }
            return HoverableModuleSlot.Visu.None;
        }

        /// <summary>
        /// First scans every grandchild of the slot's grandparent, which includes the slot itself
        /// and its siblings. For example, with grandparent G, parent P and slot S, a "Module" under
        /// any child of G returns true. It then checks the slot's own direct children.
        /// </summary>
        private bool AlreadyHasModuleInstalled()
        {
            Transform parent = this.transform.parent;
            if (parent != null && parent.parent != null)
            {
                foreach (Transform grandparentChild in parent.parent)
                {
                    foreach (Transform grandchild in grandparentChild)
                    {
                        if (grandchild.CompareTag("Module"))
                            return true;
                    }
                }
            }
            foreach (Transform child in this.transform)
            {
                if (child.CompareTag("Module"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// None hides all three placement visualizers; each other value shows exactly one.
        /// </summary>
        private enum Visu
        {
            None,
            CanPlaceModule,
            CanReplaceModule,
            CantPlaceDueToShipDamage,
        }
    }
}
