/*
 * Shows the actions a player can take with the surplus of one resource kind, chosen by type:
 * convert it into fuel, dump it, or craft a resource pack that goes into module storage. Each
 * frame, Update looks up the local player's data. It shows the convert panel when world rules give
 * a nonzero conversion rate and the surplus covers at least one unit, and the dump panel
 * otherwise, then refreshes the hover texts. The button handlers read the player data again at
 * click time. ResPackCraftCheck serves both the per-frame button state and the pack click, so both
 * apply the same rules.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	public class ResourceActionsPanel : MonoBehaviour, IHasLocalizedValue
	{
		public enum ResourceType
		{
			None,
			Fuel,
			Organics,
			Explosives,
			Exotics,
			Synthetics,
			Metals
		}

		/// <summary>
		/// Selects which PlayerResource and which WorldRules conversion field the panel reads; None
		/// yields no resource, so the whole group stays hidden.
		/// </summary>
		public ResourceActionsPanel.ResourceType type;

		/// <summary>
		/// When set, Update hands the surplus to DistributeSurplus(false) every frame before
		/// deciding which panel to show.
		/// </summary>
		public bool autoDistributeExcess;

		public GameObject group;

		public GameObject dumpExcessPanel;

		public Button dumpExcessButton;

		public GameObject convertPanel;

		public Button convertButton;

		public HoverableUI convertHover;

		/// <summary>
		/// Format string whose {0} receives the whole fuel units returned by
		/// CalcConversionFuelToGet; it goes through Localization.TT before formatting.
		/// </summary>
		[TextArea]
		public string convertHoverTemplate = "Get {0} from conversion";

		public GameObject packPanel;

		public Button packButton;

		public HoverableUI packHover;

		/// <summary>
		/// Instantiated by PackClicked; its scrapGet for the chosen resource, minus the world craft
		/// cost for that resource, caps how much one pack may hold.
		/// </summary>
		public ShipModule resPackPrefab;

		/// <summary>
		/// Exposes the convert hover template as the localizable value; MaxLengthHint and Comment
		/// supply a zero length hint and a fixed context label.
		/// </summary>
		public string Value
		{
			get
			{
				return this.convertHoverTemplate;
			}
		}

		public int MaxLengthHint
		{
			get
			{
				return 0;
			}
		}

		public string Comment
		{
			get
			{
				return "ResourceActionsPanel";
			}
		}

		/// <summary>
		/// Listeners added here are removed in OnDisable, so re-enabling does not stack duplicate
		/// handlers; convertButton may be left unassigned, while dumpExcessButton and packButton
		/// are dereferenced directly.
		/// </summary>
		private void OnEnable()
		{
			this.dumpExcessButton.onClick.AddListener(new UnityAction(this.DumpExcessClicked));
			if (this.convertButton != null)
			{
				this.convertButton.onClick.AddListener(new UnityAction(this.ConvertClicked));
			}
			this.packButton.onClick.AddListener(new UnityAction(this.PackClicked));
		}

		private void OnDisable()
		{
			this.dumpExcessButton.onClick.RemoveListener(new UnityAction(this.DumpExcessClicked));
			if (this.convertButton != null)
			{
				this.convertButton.onClick.RemoveListener(new UnityAction(this.ConvertClicked));
			}
			this.packButton.onClick.RemoveListener(new UnityAction(this.PackClicked));
		}

		private void Update()
		{
			bool showDump = false;
			bool showConvert = false;
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			PlayerResource playerResource = this.GetPlayerResource(playerData);
			if (playerResource != null)
			{
				if (this.autoDistributeExcess)
				{
					playerResource.DistributeSurplus(false);
				}
				// Convert is chosen over dump only when a rate exists, the surplus reaches at
				// least one full rate and a convert panel is assigned; e.g. surplus 25 at rate 10
				// shows convert, while surplus 5 shows dump.
				if (playerResource.Surplus > 0)
				{
					float conversionCostIntoFuel = this.GetConversionCostIntoFuel();
					if (conversionCostIntoFuel != 0f && playerResource.Surplus >= conversionCostIntoFuel && this.convertPanel != null)
					{
						showConvert = true;
					}
					else
					{
						showDump = true;
					}
				}
			}
			bool showGroup = showDump || showConvert;
			// Active states are compared first so SetActive is called only when the state changes.
			if (this.group.activeSelf != showGroup)
			{
				this.group.SetActive(showGroup);
			}
			if (showGroup)
			{
				if (this.dumpExcessPanel.activeSelf != showDump)
				{
					this.dumpExcessPanel.SetActive(showDump);
				}
				if (this.convertPanel != null && this.convertPanel.activeSelf != showConvert)
				{
					this.convertPanel.SetActive(showConvert);
				}
				if (showConvert && this.convertHover != null)
				{
					this.convertHover.hoverText = string.Format(Localization.TT(this.convertHoverTemplate), this.CalcConversionFuelToGet(playerData));
				}
				// Pack state is evaluated only while the group is visible, that is, while there is
				// a surplus to act on.
				int resToPack;
				ResourceValueGroup cost;
				ResourceValueGroup packValue;
				bool hasUsableStorage;
				bool canPayCost;
				// The button is enabled only with free storage and enough to pay; otherwise the
				// hover names the first failing reason, checking storage before cost.
				bool interactable = this.ResPackCraftCheck(out resToPack, out cost, out packValue, out hasUsableStorage, out canPayCost);
				this.packButton.interactable = interactable;
				if (interactable)
				{
					this.packHover.hoverText = string.Format(Localization.TT("Craft resource pack that holds {0} {1}, place directly into storage.\nCost {2} fuel"), resToPack, Localization.TT(playerResource.Name).ToLowerInvariant(), cost.fuel);
				}
				else if (!hasUsableStorage)
				{
					this.packHover.hoverText = ((!WorldRules.Impermanent.StorageDisabled) ? Localization.TT("No free module storage slot available, cannot craft resource packs") : Localization.TT("Module storage disabled, cannot craft resource packs"));
				}
				else if (!canPayCost)
				{
					this.packHover.hoverText = string.Format(Localization.TT("Not enough resources to create resource packs. Cost {0} fuel"), cost.fuel);
				}
			}
		}

		/// <summary>
		/// Computes the pack contents and the total charge: resToPack is the surplus capped by the
		/// prefab's scrapGet minus the craft cost for that resource, and cost becomes the craft
		/// cost plus the packed amount. Example for Metals: surplus 50, scrapGet.metals 40, and a
		/// craft cost of 5 fuel and 0 metals give resToPack 40 and a charge of 5 fuel plus 40
		/// metals.
		/// </summary>
		private bool ResPackCraftCheck(out int resToPack, out ResourceValueGroup cost, out ResourceValueGroup packValue, out bool hasUsableStorage, out bool hasEnoughForPayingCraftingCost)
		{
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			PlayerResource playerResource = this.GetPlayerResource(playerData);
			resToPack = 0;
			packValue = default(ResourceValueGroup);
			// Without WorldRules, crafting charges nothing beyond the packed amount.
			cost = ((WorldRules.Instance == null) ? ResourceValueGroup.Empty : WorldRules.Instance.resourcePackCraftCost);
			switch (this.type)
			{
			case ResourceActionsPanel.ResourceType.Fuel:
				resToPack = Mathf.Min(playerResource.Surplus, (int)(this.resPackPrefab.scrapGet.fuel - cost.fuel));
				packValue.fuel = resToPack;
				break;
			case ResourceActionsPanel.ResourceType.Organics:
				resToPack = Mathf.Min(playerResource.Surplus, (int)(this.resPackPrefab.scrapGet.organics - cost.organics));
				packValue.organics = resToPack;
				break;
			case ResourceActionsPanel.ResourceType.Explosives:
				resToPack = Mathf.Min(playerResource.Surplus, (int)(this.resPackPrefab.scrapGet.explosives - cost.explosives));
				packValue.explosives = resToPack;
				break;
			case ResourceActionsPanel.ResourceType.Exotics:
				resToPack = Mathf.Min(playerResource.Surplus, (int)(this.resPackPrefab.scrapGet.exotics - cost.exotics));
				packValue.exotics = resToPack;
				break;
			case ResourceActionsPanel.ResourceType.Synthetics:
				resToPack = Mathf.Min(playerResource.Surplus, (int)(this.resPackPrefab.scrapGet.synthetics - cost.synthetics));
				packValue.synthetics = resToPack;
				break;
			case ResourceActionsPanel.ResourceType.Metals:
				resToPack = Mathf.Min(playerResource.Surplus, (int)(this.resPackPrefab.scrapGet.metals - cost.metals));
				packValue.metals = resToPack;
				break;
			}
			// Adding packValue makes the packed resource part of the same affordability check and
			// of the later charge.
			cost += packValue;
			hasEnoughForPayingCraftingCost = cost.CheckHasEnough(playerData, 1f);
			hasUsableStorage = (!WorldRules.Impermanent.StorageDisabled && StoragePanel.HasRoom(Ownership.Owner.Me));
			return hasUsableStorage && hasEnoughForPayingCraftingCost;
		}

		private void DumpExcessClicked()
		{
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			PlayerResource playerResource = this.GetPlayerResource(playerData);
			if (playerResource != null)
			{
				// The counter is bumped before distributing, and only when the resource exists.
				playerData.dumpExcessCount++;
				playerResource.DistributeSurplus(true);
			}
		}

		private void ConvertClicked()
		{
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			PlayerResource playerResource = this.GetPlayerResource(playerData);
			if (playerData == null || playerResource == null)
			{
				return;
			}
			// Fuel is computed from the surplus before that surplus is distributed below; a zero
			// result adds nothing and skips distribution.
			int fuelToGet = this.CalcConversionFuelToGet(playerData);
			if (fuelToGet == 0)
			{
				return;
			}
			playerData.Fuel.Add(fuelToGet, Localization.tt("resource conversion"));
			playerResource.DistributeSurplus(true);
		}

		private void PackClicked()
		{
			int resToPack;
			ResourceValueGroup cost;
			ResourceValueGroup packValue;
			bool hasUsableStorage;
			bool canPayCost;
			// The check is repeated at click time because storage and resources may have changed
			// since the last frame.
			if (!this.ResPackCraftCheck(out resToPack, out cost, out packValue, out hasUsableStorage, out canPayCost))
			{
				return;
			}
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			// The pack is created only if the charge succeeds; the copy's scrapGet is replaced by
			// packValue, so it holds only the packed resource.
			if (cost.ConsumeFrom(playerData, 1f, Localization.tt("resource pack crafting")))
			{
				ShipModule resPack = UnityEngine.Object.Instantiate<ShipModule>(this.resPackPrefab);
				resPack.scrapGet = packValue;
				StoragePanel.TryToStore(Ownership.Owner.Me, resPack.gameObject);
			}
		}

		/// <summary>
		/// Returns the whole fuel units the surplus buys as floor(surplus / rate), e.g. surplus 25
		/// at rate 10 gives 2; a zero rate or missing data returns 0, which also avoids dividing by
		/// zero.
		/// </summary>
		private int CalcConversionFuelToGet(PlayerData pd)
		{
			PlayerResource playerResource = this.GetPlayerResource(pd);
			if (pd == null || playerResource == null)
			{
				return 0;
			}
			float conversionCostIntoFuel = this.GetConversionCostIntoFuel();
			if (conversionCostIntoFuel == 0f)
			{
				return 0;
			}
			return Mathf.FloorToInt(playerResource.Surplus / conversionCostIntoFuel);
		}

		private PlayerResource GetPlayerResource(PlayerData pd)
		{
			if (pd == null)
			{
				return null;
			}
			switch (this.type)
			{
			case ResourceActionsPanel.ResourceType.Fuel:
				return pd.Fuel;
			case ResourceActionsPanel.ResourceType.Organics:
				return pd.Organics;
			case ResourceActionsPanel.ResourceType.Explosives:
				return pd.Explosives;
			case ResourceActionsPanel.ResourceType.Exotics:
				return pd.Exotics;
			case ResourceActionsPanel.ResourceType.Synthetics:
				return pd.Synthetics;
			case ResourceActionsPanel.ResourceType.Metals:
				return pd.Metals;
			default:
				return null;
			}
		}

		/// <summary>
		/// A return of 0 means conversion is unavailable for this type or without WorldRules, and
		/// both Update and CalcConversionFuelToGet treat it that way.
		/// </summary>
		private float GetConversionCostIntoFuel()
		{
			WorldRules worldRules = WorldRules.Instance;
			if (worldRules == null)
			{
				return 0f;
			}
			switch (this.type)
			{
			case ResourceActionsPanel.ResourceType.Fuel:
				return worldRules.conversionCostIntoFuel.fuel;
			case ResourceActionsPanel.ResourceType.Organics:
				return worldRules.conversionCostIntoFuel.organics;
			case ResourceActionsPanel.ResourceType.Explosives:
				return worldRules.conversionCostIntoFuel.explosives;
			case ResourceActionsPanel.ResourceType.Exotics:
				return worldRules.conversionCostIntoFuel.exotics;
			case ResourceActionsPanel.ResourceType.Synthetics:
				return worldRules.conversionCostIntoFuel.synthetics;
			case ResourceActionsPanel.ResourceType.Metals:
				return worldRules.conversionCostIntoFuel.metals;
			default:
				return 0f;
			}
		}
	}
}
