/*
 * Each frame, the panel reads the selected module slot and closes itself if there is none. It
 * fills the slot's header and shows a warning when a module already occupies the slot. It builds a
 * list of actions once per selected slot: slot upgrades first, then craftable module prefabs.
 * Those prefabs come either from the slot itself or from the static override list, filtered by
 * accepted type. Every frame it refreshes each row with the local player's data and resizes the
 * scroll view to fit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
/// <summary>
/// ModuleSlot's screen panel allowing module crafting and upgrading/downgrading.
/// </summary>
    public class ModuleSlotActionsPanel:MonoBehaviourExtended
    {
        //component references

        public Text displayName, description;
        public Image avatarRenderer;
        public ModuleSlotListItem itemProto;
        public Transform itemContainer;
        public GameObject warningsGroup;
        public Text warnings;
        [HutongGames.PlayMaker.Tooltip("preferredHeight of this is changed based on how many items are shown")]
        public LayoutElement scrollView;

        [HutongGames.PlayMaker.Tooltip("How many items can be shown before scrolling will happen")]
        public float maxItemsToFit = 5;

        public Button closeButton;

        /// <summary>
        /// Rows built here set exactly one of slotUpgrade or craftableModulePrefab, always together
        /// with slot.
        /// </summary>
        public class Item //may be either of slot upgrade/downgrade or module crafting
        {
            public ModuleSlot.Upgrade slotUpgrade;
            public ShipModule craftableModulePrefab;
            public ModuleSlot slot;
        }

        //temps

        List <Item> items;
        List <ModuleSlotListItem> uiItems;
        ModuleSlot prevSlot;

        /// <summary>
        /// Static, so it is shared by every panel; when non-null it replaces each slot's own
        /// craftable list, keeping only prefabs whose type the slot accepts.
        /// </summary>
        public static List <ShipModule> altCraftableModulePrefabs = null;

        //methods

        void OnEnable()
        {
            // Paired with the removal in OnDisable so repeated enable cycles never attach Close
            // twice.
            closeButton.onClick.AddListener(Close);
        }

        void OnDisable()
        {
            closeButton.onClick.RemoveListener(Close);
        }

        void Close()
        {
            Destroy(gameObject);
        }

        void Start()
        {
            // Fills the panel and builds its rows at startup instead of waiting for the first
            // Update.
            Update();
        }

        void Update()
        {
            var slot = SelectionManager.GetExactlyOneSelectedItem <ModuleSlot>();

            // Losing the selection destroys the panel, and the return skips all use of the null
            // slot.
            if(slot == null)
            {
                Close();
                return;
            }

            displayName.text = slot.DisplayNameLocalized;
            description.text = TT(slot.description);
            avatarRenderer.sprite = slot.avatar;

            var slotRoot = slot.ModuleSlotRoot;
            var existingModule = slotRoot == null? null : slotRoot.Module;
            var somethingDisabled = false;

            // The warning is only raised while slot upgrades are allowed by the world rules.
            if(WorldRules.Impermanent.slotUpgradeDisabled is false)
                if(existingModule != null)
                {
                    somethingDisabled = true;
                    warnings.text = TT("A module is already in slot, some slot upgrades/downgrades and module crafting are not possible");
                }

            // Toggles only on a change; the warning text is left as is when the group is hidden.
            if(warningsGroup.activeSelf != somethingDisabled)
                warningsGroup.SetActive(somethingDisabled);

            //rebuild UI list

            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);

            // The list is rebuilt only on first run or when another slot is selected; otherwise
            // the existing rows are kept and just refreshed below.
            if(items is null || prevSlot != slot)
            {
                items = new();

                if(WorldRules.Impermanent.slotUpgradeDisabled is false)
                    foreach(var upgrade in slot.upgrades)
                        items.Add(
                            new()
                            {
                                slotUpgrade = upgrade,
                                slot = slot
                            }
                        );

                if(altCraftableModulePrefabs is null)
                {
                    foreach(var craftable in slot.craftableModulePrefabs)
                        items.Add(
                            new()
                            {
                                craftableModulePrefab = craftable,
                                slot = slot
                            }
                        );
                }else
                {
                    foreach(var craftable in altCraftableModulePrefabs)
                        if(slot.acceptedModuleTypes.Contains(craftable.type))
                            items.Add(
                                new()
                                {
                                    craftableModulePrefab = craftable,
                                    slot = slot
                                }
                            );
                }

                uiItems = SolretorUtil.RebuildUiList
                (
                    itemContainer.transform, itemProto, items, (ModuleSlotListItem ui, Item item) =>
                        ui.FillWithDataFrom(item, pd)
                );

                // Remembering the slot is what stops the rebuild from happening on every frame.
                prevSlot = slot;
            }

            foreach(var ui in uiItems)
                ui.Refresh(pd);

            // Row height times the row count, capped at maxItemsToFit: 40-unit rows with 7 items
            // give 40 × 5 = 200, while 3 items give 120.
            scrollView.preferredHeight
                = (itemProto.transform as RectTransform).sizeDelta.y * Mathf.Min(uiItems.Count, maxItemsToFit);
        }
    }
}
