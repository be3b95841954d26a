/*
 * One entry in a module slot action list, showing either a slot upgrade or downgrade or a module
 * craft, along with its costs. FillWithDataFrom stores the item, sets the text, hover text, avatar
 * and group visibility, then calls Refresh. Refresh redraws each cost in red when the player lacks
 * it and enables the button only when the slot allows the action and the player can afford it. A
 * click re-checks resources, performs the action, settles resources only if the action succeeded,
 * and selects the newly created slot or module. The click listener is added on enable and removed
 * on disable.
 */
using SOLRETOR;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    public class ModuleSlotListItem : MonoBehaviour
    {
        public Button button;
        public Text text;
        public HoverableUI hoverable;
        public Image avatarRenderer;

        public GameObject isUpgradeGroup;
        public GameObject isDowngradeGroup;
        public GameObject isCraftGroup;

        public Text costFuel;
        public Text costOrganics;
        public Text costExplosives;
        public Text costExotics;
        public Text costSynthetics;
        public Text costMetals;
        public Text costCredits;

        public GameObject costLabel;
        public GameObject gainLabel;

        /// <summary>
        /// Set by FillWithDataFrom; Refresh returns early while it is null.
        /// </summary>
        ModuleSlotActionsPanel.Item Item;

        public void FillWithDataFrom(ModuleSlotActionsPanel.Item item, PlayerData pd)
        {
            Item = item;

            gameObject.SetActive(true);

            var slotUpgrade = item.slotUpgrade;
            // If an item has both an upgrade and a craft prefab, the craft branch runs second and
            // its text and group states win.
            if (slotUpgrade != null)
            {
                text.text = Localization.TT(slotUpgrade.text);
                hoverable.hoverText = Localization.TT(slotUpgrade.upgradeToSlotPrefab.description);
                avatarRenderer.sprite = slotUpgrade.upgradeToSlotPrefab.avatar;

                // Each toggle compares activeSelf first, so SetActive runs only on a change. A
                // downgrade shows the gain label instead of the cost label.
                if (isUpgradeGroup.activeSelf != !slotUpgrade.isDowngrade)
                {
                    isUpgradeGroup.SetActive(!slotUpgrade.isDowngrade);
                }
                if (isDowngradeGroup.activeSelf != slotUpgrade.isDowngrade)
                {
                    isDowngradeGroup.SetActive(slotUpgrade.isDowngrade);
                }
                if (isCraftGroup.activeSelf)
                {
                    isCraftGroup.SetActive(false);
                }

                if (costLabel.activeSelf != !slotUpgrade.isDowngrade)
                {
                    costLabel.SetActive(!slotUpgrade.isDowngrade);
                }
                if (gainLabel.activeSelf != slotUpgrade.isDowngrade)
                {
                    gainLabel.SetActive(slotUpgrade.isDowngrade);
                }
            }

            var craftableModulePrefab = item.craftableModulePrefab;
            if (craftableModulePrefab != null)
            {
                text.text = string.Format(Localization.TT("Craft {0}"), craftableModulePrefab.displayName);
                hoverable.hoverText = Localization.TT(craftableModulePrefab.description);
                avatarRenderer.sprite = craftableModulePrefab.image;

                if (isUpgradeGroup.activeSelf)
                {
                    isUpgradeGroup.SetActive(false);
                }
                if (isDowngradeGroup.activeSelf)
                {
                    isDowngradeGroup.SetActive(false);
                }
                if (!isCraftGroup.activeSelf)
                {
                    isCraftGroup.SetActive(true);
                }

                if (!costLabel.activeSelf)
                {
                    costLabel.SetActive(true);
                }
                if (gainLabel.activeSelf)
                {
                    gainLabel.SetActive(false);
                }
            }

            Refresh(pd);
        }

        public void Refresh(PlayerData pd)
        {
            var i = Item;
            if (i == null)
            {
                return;
            }

            var slotUpgrade = i.slotUpgrade;
            if (slotUpgrade != null)
            {
                // A cost stays white for a downgrade, when there is no player data, or when the
                // player's total covers it. For example, a cost of 10 fuel with 7 in stock shows
                // red.
                UpdateCostItem(costFuel, slotUpgrade.cost.fuel, slotUpgrade.isDowngrade || pd == null || pd.Fuel.Total >= slotUpgrade.cost.fuel);
                UpdateCostItem(costOrganics, slotUpgrade.cost.organics, slotUpgrade.isDowngrade || pd == null || pd.Organics.Total >= slotUpgrade.cost.organics);
                UpdateCostItem(costExplosives, slotUpgrade.cost.explosives, slotUpgrade.isDowngrade || pd == null || pd.Explosives.Total >= slotUpgrade.cost.explosives);
                UpdateCostItem(costExotics, slotUpgrade.cost.exotics, slotUpgrade.isDowngrade || pd == null || pd.Exotics.Total >= slotUpgrade.cost.exotics);
                UpdateCostItem(costSynthetics, slotUpgrade.cost.synthetics, slotUpgrade.isDowngrade || pd == null || pd.Synthetics.Total >= slotUpgrade.cost.synthetics);
                UpdateCostItem(costMetals, slotUpgrade.cost.metals, slotUpgrade.isDowngrade || pd == null || pd.Metals.Total >= slotUpgrade.cost.metals);
                UpdateCostItem(costCredits, slotUpgrade.cost.credits, slotUpgrade.isDowngrade || pd == null || pd.Credits >= slotUpgrade.cost.credits);

                // Upgrades need slot permission and, when player data exists, enough resources.
                // Downgrades need only slot permission, because they pay the player.
                if (!slotUpgrade.isDowngrade)
                {
                    button.interactable = i.slot.CanUpgradeTo(slotUpgrade) && (pd == null || slotUpgrade.cost.CheckHasEnough(pd));
                }
                else
                {
                    button.interactable = i.slot.CanUpgradeTo(slotUpgrade);
                }
            }

            var craftableModulePrefab = i.craftableModulePrefab;
            if (craftableModulePrefab != null)
            {
                UpdateCostItem(costFuel, craftableModulePrefab.craftCost.fuel, pd == null || pd.Fuel.Total >= craftableModulePrefab.craftCost.fuel);
                UpdateCostItem(costOrganics, craftableModulePrefab.craftCost.organics, pd == null || pd.Organics.Total >= craftableModulePrefab.craftCost.organics);
                UpdateCostItem(costExplosives, craftableModulePrefab.craftCost.explosives, pd == null || pd.Explosives.Total >= craftableModulePrefab.craftCost.explosives);
                UpdateCostItem(costExotics, craftableModulePrefab.craftCost.exotics, pd == null || pd.Exotics.Total >= craftableModulePrefab.craftCost.exotics);
                UpdateCostItem(costSynthetics, craftableModulePrefab.craftCost.synthetics, pd == null || pd.Synthetics.Total >= craftableModulePrefab.craftCost.synthetics);
                UpdateCostItem(costMetals, craftableModulePrefab.craftCost.metals, pd == null || pd.Metals.Total >= craftableModulePrefab.craftCost.metals);
                UpdateCostItem(costCredits, craftableModulePrefab.craftCost.credits, pd == null || pd.Credits >= craftableModulePrefab.craftCost.credits);

                // With no player data, affordability is ignored and only CanCraft decides.
                button.interactable = i.slot.CanCraft(craftableModulePrefab) && (pd == null || craftableModulePrefab.craftCost.CheckHasEnough(pd));
            }
        }

        void UpdateCostItem(Text text, float cost, bool textNotRed)
        {
            // A zero cost hides the parent row. The value is truncated for display, so 2.7 shows
            // as 2.
            var isCost = cost != 0;
            if (text.transform.parent.gameObject.activeSelf != isCost)
            {
                text.transform.parent.gameObject.SetActive(isCost);
            }
            text.text = ((int)cost).ToString();
            text.color = textNotRed ? Color.white : Color.red;
        }

        void Clicked()
        {
            var item = Item;

            var upgrade = item.slotUpgrade;
            if (upgrade != null)
            {
                // Resources are re-checked at click time, because they may have changed since the
                // last Refresh.
                var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                bool hasResources = upgrade.isDowngrade || pd == null || upgrade.cost.CheckHasEnough(pd);

                if (hasResources)
                {
                    // The root is captured before DoUpgrade destroys and recreates the slot, and
                    // is used afterward to select the new slot instance.
                    var mr = item.slot.ModuleSlotRoot;

                    if (item.slot.DoUpgrade(upgrade))
                    {
                        if (pd != null)
                        {
                            // Payment happens only after a successful upgrade, so a failed upgrade
                            // costs nothing; a downgrade adds the cost to the player instead.
                            if (!upgrade.isDowngrade)
                            {
                                upgrade.cost.ConsumeFrom(pd, 1f, Localization.tt("module slot upgrade"));
                            }
                            else
                            {
                                upgrade.cost.ProduceTo(pd, 1f, Localization.tt("module slot downgrade"));
                            }
                        }

                        var sm = SelectionManager.Instance;
                        if (sm != null)
                        {
                            sm.SelectOne(mr.SlotCreator.Instance);
                        }
                    }
                }
            }

            var module = item.craftableModulePrefab;
            if (module != null)
            {
                var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                // As with upgrades, a missing PlayerData lets the craft proceed without charging
                // anything.
                bool hasResources = pd == null || module.craftCost.CheckHasEnough(pd);

                if (hasResources)
                {
                    var mr = item.slot.ModuleSlotRoot;

                    if (item.slot.DoCraft(module))
                    {
                        if (pd != null)
                        {
                            // Crafting cost is taken only after DoCraft succeeds.
                            module.craftCost.ConsumeFrom(pd, 1f, Localization.tt("module crafting"));
                        }

                        var sm = SelectionManager.Instance;
                        if (sm != null)
                        {
                            // Selects the module just created through the root captured before
                            // crafting.
                            sm.SelectOne(mr.ModuleCreator.Instance);
                        }
                    }
                }
            }
        }

        void OnEnable()
        {
            // Paired with RemoveListener in OnDisable, so re-enabling does not register Clicked
            // twice.
            button.onClick.AddListener(Clicked);
        }

        void OnDisable()
        {
            button.onClick.RemoveListener(Clicked);
        }
    }
}
