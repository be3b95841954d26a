using System;
using System.Runtime.CompilerServices;
using System.Text;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Tooltip for a module slot. It also toggles markers showing whether the single selected
    /// module could go here, and whether an affordable upgrade exists.
    /// </summary>
    public class HoverableModuleSlot : Hoverable
    {
        public GameObject canPlaceHereVisualizer;
        public GameObject canPlaceHereLaterVisualizer;
        public GameObject cantPlaceDueToShipDamageVisualizer;
        public GameObject isUpgradable;
        private PlayMakerFSM uiSelectionManager;

        private ModuleSlot ModuleSlot => this.GetCachedComponent<ModuleSlot>(true, false);


        public override void UpdateHoverText()
        {
            ModuleSlot moduleSlot = this.ModuleSlot;
            if ((UnityEngine.Object)moduleSlot == (UnityEngine.Object)null)
                return;
            StringBuilder stringBuilder = SolretorShared.StringBuilder;
            stringBuilder.Append(moduleSlot.DisplayNameLocalized);
            if (!string.IsNullOrEmpty(moduleSlot.description))
                stringBuilder.Append('\n').Append(TT(moduleSlot.description));
            this.hoverText = ((object)stringBuilder).ToString();
        }

        private void Start()
        {
            this.DoIt();
        }

        private void Update()
        {
            this.DoIt();
        }

        /// <summary>
        /// Runs every frame. Each marker is reset to world identity rotation when its state flips,
        /// so it appears upright however the slot is rotated.
        /// </summary>
        private void DoIt()
        {
            GameObject selectedGo = SelectionManager.GetExactlyOneSelectedGo();
            // A null selection yields Visu.None, which hides all three markers.
            HoverableModuleSlot.Visu visu = this.ShouldShowVisu((object)selectedGo);
            bool showVisu1 = visu == HoverableModuleSlot.Visu.CanPlaceModule;
            bool showVisu2 = visu == HoverableModuleSlot.Visu.CanReplaceModule;
            bool damageTokens = visu == HoverableModuleSlot.Visu.CantPlaceDueToShipDamage;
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
            WarningsVisualizer instance = WarningsVisualizer.Instance;
            bool flag3 = false;
            // The upgrade marker is considered only while the warnings visualizer's
            // module-slot-upgrades hover is active.
            if ((UnityEngine.Object) moduleSlot != (UnityEngine.Object) null && (UnityEngine.Object) instance != (UnityEngine.Object) null && instance.moduleSlotUpgradesHover.hover)
            {
                PlayerData playerData = PerFrameCache.FindPlayerData(moduleSlot.Ownership.GetOwner());
                // An upgrade counts if it is not a downgrade, the slot can take it, and the owner
                // can pay one unit of its cost. When the owner has no player data, the cost is not
                // checked.
                if (Array.Exists<ModuleSlot.Upgrade>(moduleSlot.upgrades, (Predicate<ModuleSlot.Upgrade>) (u => !u.isDowngrade && moduleSlot.CanUpgradeTo(u) && ((UnityEngine.Object) playerData == (UnityEngine.Object) null || (bool) u.cost.CheckHasEnough(playerData, 1f)))))
                    flag3 = true;
            }
            if (this.isUpgradable.activeSelf != flag3)
                this.isUpgradable.SetActive(flag3);
            if (!flag3)
                return;
            // While shown, the marker is kept at world identity rotation every frame, not only
            // when it first appears.
            this.isUpgradable.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Returns None unless the selection is a GameObject tagged "Module" that has a ShipModule,
        /// the slot is not enemy-owned, and the slot accepts that module type.
        /// </summary>
        private HoverableModuleSlot.Visu ShouldShowVisu(object selectedObject)
        {
            GameObject gameObject1 = selectedObject as GameObject;
            if ((UnityEngine.Object) gameObject1 == (UnityEngine.Object) null || !gameObject1.CompareTag("Module"))
                return HoverableModuleSlot.Visu.None;
            ShipModule component = gameObject1.GetComponent<ShipModule>();
            if ((UnityEngine.Object) component == (UnityEngine.Object) null)
                return HoverableModuleSlot.Visu.None;
            ModuleSlot moduleSlot = this.ModuleSlot;
            if (moduleSlot.Ownership.GetOwner() == Ownership.Owner.Enemy)
                return HoverableModuleSlot.Visu.None;
            if (!Extensions.Contains<ShipModule.Type>(moduleSlot.acceptedModuleTypes, component.type))
                return HoverableModuleSlot.Visu.None;
            GameObject gameObject2 = FsmVariables.GlobalVariables.GetFsmGameObject("g selected ui go").Value;
            SelectionManager instance1 = SelectionManager.Instance;
            UiSelectionManager instance2 = UiSelectionManager.Instance;
            // Markers appear only while a move-module target is awaited, or while a loot or
            // storage panel element on Unity's UI layer (5) is selected.
            bool flag1 = (UnityEngine.Object) instance1 != (UnityEngine.Object) null && instance1.IsWaitingMovemoduleTarget || (UnityEngine.Object) instance2 != (UnityEngine.Object) null && instance2.WaitMovemoduleTarget || (UnityEngine.Object) gameObject2 != (UnityEngine.Object) null && gameObject2.layer == 5 && (gameObject2.CompareTag("Loot panel element") || gameObject2.CompareTag("Storage panel element"));
            if (flag1)
            {
                // Blocking damage tokens take priority over both placement markers.
                if (moduleSlot.HasBlockingDamageTokens())
                    return HoverableModuleSlot.Visu.CantPlaceDueToShipDamage;
                return this.AlreadyHasModuleInstalled() ? HoverableModuleSlot.Visu.CanReplaceModule : HoverableModuleSlot.Visu.CanPlaceModule;
            }
            return HoverableModuleSlot.Visu.None;
        }

        /// <summary>
        /// First checks every grandchild of the grandparent, a level that includes this object and
        /// its siblings, for the "Module" tag. Then it checks this object's own children.
        /// </summary>
        private bool AlreadyHasModuleInstalled()
        {
            Transform transform1 = this.transform.parent;
            if ((UnityEngine.Object) transform1 != (UnityEngine.Object) null && (UnityEngine.Object) transform1.parent != (UnityEngine.Object) null)
            {
                foreach (Transform transform2 in transform1.parent)
                {
                    foreach (Transform transform3 in transform2)
                    {
                        if (((Component)transform3).CompareTag("Module"))
                            return true;
                    }
                }
            }
            foreach (Transform transform4 in this.transform)
            {
                if (((Component)transform4).CompareTag("Module"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// CanPlaceModule, CanReplaceModule and CantPlaceDueToShipDamage each drive one visualizer.
        /// None hides them all.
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
