/*
 * Defines a perk's inspector data and applies it to a player's flagship: stat bonuses, a resource
 * adder component, extra crew, replaced modules, and extra modules placed into cargo.
 * TakeRepAndApplyEffects performs these steps in order, reseeding the shared random generator from
 * the run seed and the perk name before picking crew. Unlock and purchase state are keyed by
 * SavegamePrefabId. Permanent purchases are appended to a saved list that LoadPurchasedPermPerkIds
 * reads back. The nested serializable classes hold the prefab pools and resource distributions
 * edited in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLRETOR.PlaymakerAction;

namespace SOLRETOR
{
    public class Perk : MonoBehaviour, IHasDisplayNameLocalized, IUnlockableItem, IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        [LocalizedAttribute] public string displayName = "Perk";
        public Sprite menuSprite;
        /// <summary>
        /// Shown as the cost text in the perk grid.
        /// </summary>
        public int repCost = 1;
        [TextArea] [Localized] public string description;
        [Tooltip("If true then buying this perk will make it permanent (otherwise you re-buy it for each run)")] public bool isPermanent;

        [Tooltip("If true then this perk is available from the beginning (otherwise UnlockItem Playmaker action needs to unlock it first)")] public bool isUnlockedByDefault;
        [Tooltip("Text shown in item unlock panel")] [Localized] public string unlockAnnouncementText;
        [Tooltip("Achievement for unlocking this perk")] public SteamAchievements.Enum unlockAchievement;

        [Tooltip("How much fate player has extra in perk selection. If set then isPermanent need to be checked too")] public int fateBonusInPerkSelection;
        public int addShipMaxHealth;
        public int addShipDeflectPercent;
        public int addShipEvasionPercent;
        public int addShipAccuracyPercent;
        public Pool[] extraCrew;
        [Tooltip("Setting this will disable randomizer and choose crew appearance by comment. If value here is a substring of comment then there's a match")] public string extraCrewChooseWithMatchingComment;
        [Tooltip("If set then crew display name is taken from here, not from crew prefab or its randomizer")] public string extraCrewDisplayNameOverride;
        [Tooltip("If set then crew description is taken from here, not from crew prefab or its randomizer")] [Localized] public string extraCrewDescripionOverride;

        public Pool[] extraModules;
        public ModuleReplacement[] moduleReplacements;
        [LocalizedAttribute] public string[] randomizerMenuStrings;
        public Randomizer randomizerResources;
        /// <summary>
        /// Id used in the unlock lists and the permanent purchase save; it is set through the Regen
        /// context menu below.
        /// </summary>
        [HideInInspector] public int savegamePrefabId;
        public bool dontLocalizeHint;

        public string DisplayNameLocalized { get { return Localization.TT(displayName); } }
        public bool IsUnlockedByDefault { get { return isUnlockedByDefault; } }
        public string UnlockAnnouncementHeadlineLocalized { get { return DisplayNameLocalized; } }
        /// <summary>
        /// Falls back to the description when no announcement text is set, so either string goes
        /// through the same localization call.
        /// </summary>
        public string UnlockAnnouncementTextLocalized { get { return Localization.TT(string.IsNullOrEmpty(unlockAnnouncementText) ? description : unlockAnnouncementText); } }
        public Sprite UnlockAnnouncementSprite { get { return menuSprite; } }
        GameObject IUnlockableItem.gameObject { get { return gameObject; } }
        public SteamAchievements.Enum UnlockAchievement { get { return unlockAchievement; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        /// <summary>
        /// Masking with int.MaxValue clears the hash's sign bit, so the id is never negative. For
        /// example, a hash of -5 becomes 2147483643.
        /// </summary>
        [ContextMenu("Regen SavegamePrefabId")]
        private void RegenSavegamePrefabId() { savegamePrefabId = name.GetHashCode() & int.MaxValue; }
        public bool DontLocalizeHint { get { return dontLocalizeHint; } }

        /// <summary>
        /// Always returns true. Stats and extra modules apply only with a flagship, but crew is
        /// still given to pd.Flagship even when it is null.
        /// </summary>
        public bool TakeRepAndApplyEffects(PlayerData pd)
        {
            var ship = pd.Flagship;
            if (ship != null)
            {
                if (addShipMaxHealth != 0) { ship.MaxHealthAdd += addShipMaxHealth; }
                // Deflect is stored as a fraction, while evasion and accuracy take whole percents.
                // A value of 15 adds 0.15 to deflectChance but adds 15 to evasionPercentAdd.
                if (addShipDeflectPercent != 0) { ship.deflectChance += addShipDeflectPercent * 0.01f; }
                if (addShipEvasionPercent != 0) { ship.evasionPercentAdd += addShipEvasionPercent; }
                if (addShipAccuracyPercent != 0) { ship.accuracyPercentAdd += addShipAccuracyPercent; }
                // Each application adds a new AddResourcesToShip component. Each amount is rolled
                // here with GetRandomInt and passed to a new ProbabilityDistribution, so the roll
                // happens at this point.
                var adder = ship.gameObject.AddComponent<AddResourcesToShip>();
                adder.condition = AddResourcesToShip.Condition.IfPlayer_NotTutorial;
                adder.fuel = new ProbabilityDistribution(randomizerResources.fuel.GetRandomInt());
                adder.organics = new ProbabilityDistribution(randomizerResources.organics.GetRandomInt());
                adder.explosives = new ProbabilityDistribution(randomizerResources.explosives.GetRandomInt());
                adder.exotics = new ProbabilityDistribution(randomizerResources.exotics.GetRandomInt());
                adder.synthetics = new ProbabilityDistribution(randomizerResources.synthetics.GetRandomInt());
                adder.metals = new ProbabilityDistribution(randomizerResources.metals.GetRandomInt());
                adder.credits = new ProbabilityDistribution(randomizerResources.credits.GetRandomInt());
            }

            // Reseeds the shared generator from the run seed, a constant offset and the perk name,
            // so later draws through SolretorRandom in this method repeat for the same seed and
            // perk.
            SolretorRandom.InitState(Mathf.Abs(StartGameCustomization.GetSeed() + 5555 + name.GetHashCode()));
            for (int i = 0; i < extraCrew.Length; i++)
            {
                var pool = extraCrew[i];
                var prefabOfOfficer = GameObjectPool.TakeRandomPrefab<GameObject>(pool.prefabs);
                if (prefabOfOfficer != null)
                {
                    var spawnedOfficerGo = GameObject.Instantiate(prefabOfOfficer);
                    var spawnedOfficer = spawnedOfficerGo.GetComponent<Crewmember>();
                    // Each officer gets its own seed from its index. With run seed 100 and a name
                    // hash of 50, officers 0 and 1 get 150 and 151.
                    spawnedOfficer.seed = Mathf.Abs(StartGameCustomization.GetSeed() + name.GetHashCode() + i);
                    var randomizeCrewmember = spawnedOfficer.RandomizeCrewmember;
                    if (randomizeCrewmember != null)
                    {
                        if (!string.IsNullOrEmpty(extraCrewChooseWithMatchingComment))
                        {
                            // Filtering must happen before Randomize, so the randomizer can only
                            // pick appearances whose comment contains the text.
                            spawnedOfficer.RandomizeCrewmember.RemoveAppearances((a) => !a.comment.Contains(extraCrewChooseWithMatchingComment));
                        }
                        ((IRandomizer)randomizeCrewmember).Randomize(spawnedOfficer.seed);
                    }
                    // Customization is loaded before the overrides below, so an override that is
                    // set replaces whatever was loaded.
                    StartGameCustomization.LoadCrewCustomization(spawnedOfficer);
                    if (!string.IsNullOrEmpty(extraCrewDisplayNameOverride))
                    {
                        spawnedOfficer.displayName = extraCrewDisplayNameOverride;
                        spawnedOfficer.dontRandomizeDisplayName = true;
                    }
                    if (!string.IsNullOrEmpty(extraCrewDescripionOverride))
                    {
                        spawnedOfficer.description = extraCrewDescripionOverride;
                        spawnedOfficer.dontRandomizeDescription = true;
                    }
                    spawnedOfficer.BuyableAssignToShip(pd.Flagship);
                }
            }
            // With no flagship the position search returns an empty list, so replacements do
            // nothing.
            if (moduleReplacements.Length > 0) { ApplyModuleReplacePerkEffectsToShip(pd.Flagship); }
            if (extraModules.Length > 0 && pd.Flagship != null) { ApplyExtraModuleEffects(pd.Flagship); }
            return true;
        }

        /// <summary>
        /// Looks only at direct children tagged as slot roots, then at each one's child named
        /// module. It collects the Instantiate components whose prefab is the same object as the
        /// given prefab or pool. A null ship gives an empty list.
        /// </summary>
        public static List<Instantiate> GetShipModuleReplacementPositions(Ship ship, GameObject oldModulePrefabOrPool)
        {
            List<Instantiate> instantiatesWithOldModule = new List<Instantiate>();
            if (ship != null)
            {
                foreach (Transform child in ship.transform)
                {
                    if (child.CompareTag("Module slot root"))
                    {
                        var moduleTransform = child.Find("module");
                        if (moduleTransform != null)
                        {
                            var instantiate = moduleTransform.GetComponent<Instantiate>();
                            if (instantiate != null && instantiate.prefab != null && instantiate.prefab == oldModulePrefabOrPool) { instantiatesWithOldModule.Add(instantiate); }
                        }
                    }
                }
            }
            return instantiatesWithOldModule;
        }

        private void ApplyModuleReplacePerkEffectsToShip(Ship ship)
        {
            foreach (var moduleChange in moduleReplacements)
            {
                var instantiates = GetShipModuleReplacementPositions(ship, moduleChange.oldModulePrefabOrPool);
                foreach (var instant in instantiates)
                {
                    // The existing instance is destroyed before the prefab is swapped, then a
                    // random pick from the new pool is spawned in the same slot.
                    instant.DoDestroy();
                    instant.prefab = GameObjectPool.TakeRandomPrefab<GameObject>(moduleChange.newModulePool);
                    instant.DoInstantiate();
                }
            }
        }

        private void ApplyExtraModuleEffects(Ship ship)
        {
            foreach (var moduleChange in extraModules)
            {
                // Picks one random prefab per pool. Pools that yield no prefab, or a prefab
                // without a ShipModule, are skipped silently; only a missing cargo container is
                // logged.
                var prefabOfModule = GameObjectPool.TakeRandomPrefab<GameObject>(moduleChange.prefabs);
                if (prefabOfModule != null)
                {
                    var shipModule = prefabOfModule.GetComponent<ShipModule>();
                    if (shipModule != null)
                    {
                        bool success = InstantiateAndPutToCargo(ship, shipModule);
                        if (!success)
                        {
                            Debug.LogError("Can't add module " + shipModule + " from perk " + name + ": there is no usable cargo container on ship");
                        }
                    }
                }
            }
        }

        private static bool InstantiateAndPutToCargo(Ship ship, ShipModule prefab)
        {
            ShipModule cargoModule = null;
            // Uses the first slot, in child order, that holds a live storage module. An empty slot
            // whose creator prefab is a storage module is instantiated on the spot and used. Slots
            // holding another module type are passed over.
            foreach (Transform child in ship.transform)
            {
                if (child.CompareTag("Module slot root"))
                {
                    var slot = child.GetComponent<ModuleSlotRoot>();
                    if (slot.Module != null)
                    {
                        if (slot.Module.type == ShipModule.Type.Storage) { cargoModule = slot.Module; break; }
                    }
                    else
                    {
                        var instantiate = slot.ModuleCreator;
                        if (instantiate != null && instantiate.prefab != null)
                        {
                            var moduleOfInstantiate = instantiate.prefab.GetComponent<ShipModule>();
                            if (moduleOfInstantiate != null && moduleOfInstantiate.type == ShipModule.Type.Storage)
                            {
                                instantiate.DoInstantiate();
                                cargoModule = instantiate.Instance.GetComponent<ShipModule>(); break;
                            }
                        }
                    }
                }
            }
            if (cargoModule == null) { return false; }
            // The new module becomes a child of the cargo module's transform before it is added to
            // storage.
            var spawnedModuleGo = GameObject.Instantiate(prefab.gameObject, cargoModule.transform);
            cargoModule.Storage.AddToStorage(spawnedModuleGo);
            return true;
        }


        [ContextMenu("Unlock permanently")]
        public void UnlockPermanently() { UnlockItem.Unlock(this); }


        /// <summary>
        /// Save path whose tag names the list of permanently bought perk ids.
        /// </summary>
        public const string PERM_SAVE_PATH = "permanent.es2?tag=permPerkIds";
        [ContextMenu("Purchase permanently")]
        public void PurchasePermanently() { SolretorES2.ListAdd<int>(PERM_SAVE_PATH, SavegamePrefabId); }

        /// <summary>
        /// Returns a new empty list when nothing has been saved yet, so callers can use Contains
        /// without a null check.
        /// </summary>
        public static List<int> LoadPurchasedPermPerkIds() { return ES2.Exists(PERM_SAVE_PATH) ? ES2.LoadList<int>(PERM_SAVE_PATH) : new List<int>(); }

        [System.Serializable]
        public class Pool { public GameObject[] prefabs; }

        [System.Serializable]
        public class ModuleReplacement { public GameObject oldModulePrefabOrPool; public GameObject[] newModulePool; }

        [System.Serializable]
        public class Randomizer { public ProbabilityDistribution credits; public ProbabilityDistribution fuel; public ProbabilityDistribution explosives; public ProbabilityDistribution organics; public ProbabilityDistribution exotics; public ProbabilityDistribution synthetics; public ProbabilityDistribution metals; }
    }
}
