/*
 * Shows one perk in the perk grid, setting its badges, image, cost and toggle from the perk prefab
 * and the id lists supplied by the caller. A perk counts as unlocked when it is unlocked by
 * default or its SavegamePrefabId is in the unlocked list. Locked perks hide their image and cost
 * and cannot be toggled. A permanent perk that has already been purchased is shown switched on,
 * fixed in place and without a cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class PerkUIGridElement : MonoBehaviour
    {
        public Toggle toggle;
        public Text repCost;
        public Image image;
        public GameObject locked;
        public GameObject shipSpecific;
        public GameObject permament;
        public HoverableUI hoverableUI;

        [System.NonSerialized] public Perk perkPrefab;

        public void FillWithDataFrom(Perk perkPrefab, List<int> unlockedItemIds, List<int> purchasedPermPerks, List<int> shipSpecificPerkIds)
        {
            this.perkPrefab = perkPrefab;
            bool isShipSpecific = shipSpecificPerkIds.Contains(perkPrefab.SavegamePrefabId);
            bool unlocked = perkPrefab.IsUnlockedByDefault || unlockedItemIds.Contains(perkPrefab.SavegamePrefabId);
            locked.SetActive(!unlocked);
            shipSpecific.SetActive(isShipSpecific);
            permament.SetActive(perkPrefab.isPermanent);
            if (unlocked)
            {
                // Uses the raw display name, not the localized one.
                name = perkPrefab.displayName;
                image.gameObject.SetActive(true); image.sprite = perkPrefab.menuSprite;
                repCost.text = perkPrefab.repCost.ToString();
                toggle.interactable = true;
                if (perkPrefab.isPermanent)
                {
                    bool purchased = purchasedPermPerks.Contains(perkPrefab.SavegamePrefabId);
                    // Only permanent perks set isOn here; other perks keep their current toggle
                    // state.
                    toggle.isOn = purchased;
                    if (purchased) { toggle.interactable = false; repCost.text = string.Empty; }
                }
            }
            else
            {
                locked.SetActive(true);
                image.gameObject.SetActive(false); image.sprite = null;
                repCost.text = string.Empty;
                toggle.interactable = false;
            }
        }
    }
}
