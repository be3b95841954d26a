/*
 * Represents a point of interest on the starmap, tracking how far the player has long-range
 * scanned, short-range scanned and discovered it, and redrawing its label, icon, hover state,
 * completed marker and area circle from that state. Radar colliders move the state forward: a
 * "Sector radar" entering sets long-range scanned, and a "Player radar" staying in range raises
 * scan progress and then discover progress each frame, both gated by the player's stealth
 * detection. Every property setter for progress, names and flags ends in UpdateStarmapVisuals, so
 * the visuals follow the state, while Start and Load write the backing fields directly and redraw
 * once at the end. Save writes fields under string tags, Load reads them back with fallbacks for
 * tags that may be absent, and Link must run after Load to resolve the FSM references kept in
 * goLinker. A PlayMaker FSM on the object drives the event flow; this class writes its text and
 * picture variables and forwards player warps to it.
 */
using JetBrains.Annotations;
using SOLRETOR.UI;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace SOLRETOR
{
    [RequireComponent(typeof(CircleCollider2D))]
    public class POI : MonoBehaviourExtended, IPrimaryLoadSave, IHoverMessageHandlers, ISelectHandler, ICanCheckIfPrefabInstance, IHasDisplayNameLocalized, IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        /// <summary>
        /// When true, DisplayNameLocalized passes displayName through TT; SetDisplayName can turn
        /// this off, and Load sets it to false when the save has no tag for it.
        /// </summary>
        private bool displayNameIsLocalized = true;

        /// <summary>
        /// When set, UpdateStarmapVisuals leaves the WorldSpaceUIText alone but still updates the
        /// icon, hover state, completed marker and area circle.
        /// </summary>
        [NonSerialized]
        public bool dontUpdateWorldSpaceUI;

        public const string TAG = "POI";
        public const string TAG_ENTRY_WARPGATE = "Entry warpgate";

        /// <summary>
        /// Star name, first starmap text line. If it's a planet then
        /// NamePOIs in Playmaker will override it
        /// </summary>
        [Tooltip("Star name, first starmap text line. If it's a planet then NamePOIs in Playmaker will override it")]
        [Localized]
        public string displayName;

        /// <summary>
        /// Set once the icon's starting sprite has been copied into scannedAndDiscoveredSprite;
        /// clearing it makes the next UpdateStarmapVisuals read the icon's current sprite again.
        /// </summary>
        [NonSerialized]
        public bool spriteStored;
        
        /// <summary>
        /// Second starmap text line
        /// </summary>
        [Tooltip("Second starmap text line"), SerializeField, Localized]
        private string name2;

        /// <summary>
        /// Third starmap text line. More lines can be added by using newline marker \n inside this line
        /// </summary>
        [Tooltip("Third starmap text line. More lines can be added by using newline marker \\n inside this line"), SerializeField, Localized]
        private string name3;

        /// <summary>
        /// Text line shown in sector map when this POI is scanned
        /// </summary>
        [Tooltip("Text line shown in sector map when this POI is scanned"), Localized]
        public string sectorText;
        
        /// <summary>
        /// If set then starmapIcon will be replaced by this when POI has not been discovered yet. May be empty too (exos)
        /// </summary>
        [Tooltip("If set then starmapIcon will be replaced by this when POI has not been discovered yet. May be empty too (exos)")]
        public Sprite unscannedSprite;
        /// <summary>
        /// Captured from starmapIcon on the first UpdateStarmapVisuals; shown once discovery
        /// finishes, and also while long-range scanned but not yet short-range scanned.
        /// </summary>
        private Sprite scannedAndDiscoveredSprite;

        [Range(0f, 1f)]
        public float asteroidChance;

        /// <summary>
        /// Often, there are too many enemy ship fleets. This is like admin option to remove it from generation cycle
        /// </summary>
        [Tooltip("If set then enemy ships are not placed on this POI")]
        public bool wontGetFleet;
        
        /// <summary>
        /// Read only in Start, which sets the backing field directly instead of going through the
        /// LongRangeScanned setter.
        /// </summary>
        [Tooltip("If set then this POI will be long range scanned from the start (from level creation). Makes sector text visible")]
        public bool isLongRangeScannedFromStart;

        /// <summary>
        /// Also implies long-range scanned; Start sets both progress values to 1, so neither the
        /// scan nor the discover phase runs.
        /// </summary>
        [Tooltip("If set then this POI will be both long range scanned and short range scanned from the start (from level creation). Makes starmap and sector text visible")]
        public bool isScannedFromStart;

        /// <summary>
        /// If set then sector radar will be used for scanning it. If not set then starmap radar will scan it
        /// </summary>
        [Tooltip("If set then sector radar will be used for scanning it. If not set then starmap radar will scan it")]
        public bool isLongRangeScannable = true;

        /// <summary>
        /// If you don't like this POI being saved then uncheck this
        /// </summary>
        [SerializeField]
        private bool isSaveable = true;

        /// <summary>
        /// If not empty then scanning time will be doubled and in the second half disover text is shown, audio is played and sprite is changed
        /// </summary>
        [Tooltip("If not empty then scanning time will be doubled and in the second half disover text is shown, audio is played and sprite is changed"), Localized]
        public string discoverText;

        /// <summary>
        /// Played when on discover event
        /// </summary>
        [Tooltip("Played when on discover event")]
        public AudioClip discoverAudioClip;
        
        /// <summary>
        /// Starmap icon is changed to this on discover event
        /// </summary>
        [Tooltip("Starmap icon is changed to this on discover event")]
        public Sprite discoverStarmapSprite;
        
        /// <summary>
        /// Visiting this counts as a natural beauty in the game victory panel
        /// </summary>
        [Tooltip("Visiting this counts as a natural beauty in the game victory panel")]
        public bool naturalBeauty;

        /// <summary>
        /// Compared in CanSeeThroughStealth against the player's detection level; with stealth 2
        /// and detection 1, neither radar advances this POI.
        /// </summary>
        public int stealthLevel;

        /// <summary>
        /// If TRUE then player starmap ship can't warp instantly AND its shields reload slowly while close to this POI
        /// </summary>
        [Tooltip("If TRUE then player starmap ship can't warp instantly AND its shields reload slowly while close to this POI")]
        public bool hasJammer;

        /// <summary>
        /// Optional; Start recolors its DrawCircle, and Save/Load store its active state and
        /// radius.
        /// </summary>
        [SerializeField]
        private GameObject starmapOrbitLine;
        /// <summary>
        /// Its sprite is replaced by CurrentSprite on every redraw.
        /// </summary>
        public SpriteRenderer starmapIcon;
        /// <summary>
        /// Shown only while LongRangeScanned; its x scale also counts toward the jammer radius in
        /// IsJamming.
        /// </summary>
        [SerializeField]
        private SpriteRenderer starmapArea;
        /// <summary>
        /// Kept active exactly when Completed is true.
        /// </summary>
        [SerializeField]
        private SpriteRenderer completedIcon;

        public bool dontLocalizeHint;

        /// <summary>
        /// Filled by the RegenSavegamePrefabId context menu command.
        /// </summary>
        [HideInInspector]
        public int savegamePrefabId;

        /// <summary>
        /// Short-range scan progress from 0 to 1; reaching 1 makes Scanned true.
        /// </summary>
        private float scanProgress;
        /// <summary>
        /// Advanced only after scanning is complete; jumps straight to 1 when discoverText is
        /// empty.
        /// </summary>
        private float discoverProgress;
        /// <summary>
        /// Set by the sector radar, RevealFleet or the start flags; controls the area circle and
        /// which sprite shows before scanning.
        /// </summary>
        private bool longRangeScanned;

        /// <summary>
        /// Player's fleet can set this flag. When Fleet Internal radar shows it, Artifacts Fsm checks for this flag to auto-initiate battle mode
        /// </summary>
        [NonSerialized]
        public bool visitIsPending;

        /// <summary>
        /// Written directly by Load, so the natural beauty count in the Visited setter is not
        /// raised again on load.
        /// </summary>
        private bool visited;
        private bool completed;
        /// <summary>
        /// Object name with "(Clone)" removed, set in Awake and compared in IsInstanceOf.
        /// </summary>
        private string prefabName;
        /// <summary>
        /// While the FSM's active state name contains this text, NotifyThatPlayerWarped sets a flag
        /// instead of sending an event.
        /// </summary>
        public const string BATTLE_CHECK_STATE_NAME = "Wait for end";

        [NotNull]
        public string DisplayNameLocalized
        {
            get
            {
                return displayNameIsLocalized ? TT(displayName) : displayName;
            }
        }

        /// <summary>
        /// Changes both the text and whether it is translated, then redraws the label.
        /// </summary>
        public void SetDisplayName(string value, bool isLocalized)
        {
            displayName = value;
            displayNameIsLocalized = isLocalized;
            UpdateStarmapVisuals();
        }

        /// <summary>
        /// Assigning through Name2 or Name3 redraws the starmap; Load writes the fields directly
        /// and redraws once afterwards.
        /// </summary>
        public string Name2
        {
            get
            {
                return name2;
            }
            set
            {
                name2 = value;
                UpdateStarmapVisuals();
            }
        }

        public string Name3
        {
            get
            {
                return name3;
            }
            set
            {
                name3 = value;
                UpdateStarmapVisuals();
            }
        }

        /// <summary>
        /// Chooses the label by phase: empty before scanning starts, "Analysing data... %" while
        /// scanning, the discover text once discovery has begun, then the name lines. For example,
        /// ScanProgress 0.4 gives the analysing line, and ScanProgress 1 with DiscoverProgress 0
        /// gives an empty label.
        /// </summary>
        private string CurrentStarmapTextLocalized
        {
            get
            {
                if (ScanProgress < 1f)
                    return ScanProgress <= 0f ? string.Empty : TT("Analysing data...") + " %";
                if (DiscoverProgress < 1f)
                    return DiscoverProgress <= 0f ? string.Empty : TT(discoverText);

                StringBuilder sb = SolretorShared.StringBuilder;
                sb.AppendLineIfSet(DisplayNameLocalized);
                sb.AppendLineIfSet(TT(Name2));
                // Name3 is tested for emptiness before translation and is followed by an explicit
                // newline character.
                if (!string.IsNullOrEmpty(Name3))
                    sb.Append(TT(Name3)).Append('\n');
                return sb.ToString();
            }
        }

        /// <summary>
        /// Seconds the current phase takes to go from 0 to 1, the inverse of its per-second speed;
        /// a PoiScanSpeed of 0.25 gives 4 seconds. Returns 0 once discovery is done.
        /// </summary>
        private float CurrentStarmapPercentDuration
        {
            get
            {
                if (ScanProgress < 1f)
                    return 1f / WorldRules.PoiScanSpeed;
                if (DiscoverProgress < 1f)
                    return 1f / WorldRules.PoiDiscoverSpeed;
                return 0f;
            }
        }

        /// <summary>
        /// Before scanning finishes this is the final sprite if long-range scanned, otherwise
        /// unscannedSprite, which may be null; during discovery it is discoverStarmapSprite; after
        /// discovery it is the final sprite again.
        /// </summary>
        private Sprite CurrentSprite
        {
            get
            {
                if (ScanProgress < 1f)
                    return LongRangeScanned ? scannedAndDiscoveredSprite : unscannedSprite;
                if (DiscoverProgress < 1f)
                    return discoverStarmapSprite;
                return scannedAndDiscoveredSprite;
            }
        }

        /// <summary>
        /// Central redraw called by every state setter. It only toggles enabled or active flags
        /// when they differ, so calling it every frame while scanning is cheap.
        /// </summary>
        public void UpdateStarmapVisuals()
        {
            if (!dontUpdateWorldSpaceUI)
            {
                var text = WorldSpaceUIText;
                text.animateMarkers = true;
                text.animateLength = true;
                text.Text = CurrentStarmapTextLocalized;
                text.percentMarkerDuration = CurrentStarmapPercentDuration;
            }

            // Records the icon's authored sprite before the first overwrite; without this the
            // final sprite would be lost once unscannedSprite is shown.
            if (!spriteStored)
            {
                scannedAndDiscoveredSprite = starmapIcon != null ? starmapIcon.sprite : null;
                spriteStored = true;
            }

            var sprite = CurrentSprite;
            if (starmapIcon != null)
                starmapIcon.sprite = sprite;

            // Make sure you can hover only SCANNED POIs
            var sphas = SimpleHoverAndSelect;
            if (sphas != null)
            {
                // A null current sprite, such as an empty unscannedSprite, disables hovering and
                // selecting.
                var should = sprite != null;
                if (sphas.enabled != should)
                    sphas.enabled = should;
            }

            if (completedIcon != null && completedIcon.gameObject.activeSelf != Completed)
                completedIcon.gameObject.SetActive(Completed);

            if (starmapArea != null)
            {
                var shouldShow = LongRangeScanned;
                if (starmapArea.gameObject.activeSelf != shouldShow)
                    starmapArea.gameObject.SetActive(shouldShow);

                FleetAI fleetAi = FleetAI;
                if (fleetAi != null)
                {
                    // While the fleet is chasing or at the player, the circle shows the
                    // lose-contact distance, otherwise the chase distance; negative values clamp
                    // to 0, and chaseIfDistanceLessThan 3 gives a scale of (3, 3, 3).
                    float visibleRadius = fleetAi.State == FleetAI.StateEnum.ChasingOrAtPlayer 
                        ? fleetAi.LooseIfDistanceMoreThan 
                        : fleetAi.chaseIfDistanceLessThan;
                    starmapArea.transform.localScale = Mathf.Max(0f, visibleRadius) * Vector3.one;
                }
            }
        }

        private PlayMakerFSM Fsm { get { return this.GetCachedComponent<PlayMakerFSM>(true); } }

        /// <summary>
        /// IsPlanet and IsShop are true when the matching component is found on this object.
        /// </summary>
        public bool IsPlanet { get { return Planet != null; } }

        public bool IsShop { get { return Shop != null; } }

        private AudioSource AudioSource { get { return this.GetCachedComponent<AudioSource>(true); } }

        /// <summary>
        /// null is OK
        /// </summary>
        private CircleCollider2D StarmapAreaCollider { get { return this.GetCachedComponent<CircleCollider2D>(true); } }

        public WorldSpaceUIText WorldSpaceUIText { get { return this.GetCachedComponent<WorldSpaceUIText>(true, true); } }

        // null is OK
        private Planet Planet { get { return this.GetCachedComponent<Planet>(true); } }

        public Shop Shop { get { return this.GetCachedComponent<Shop>(true); } }

        public FleetAI FleetAI { get { return this.GetCachedComponent<FleetAI>(true); } }

        // null is OK
        public WarpGate WarpGate { get { return this.GetCachedComponent<WarpGate>(true); } }

        public SimpleHoverAndSelect SimpleHoverAndSelect { get { return this.GetCachedComponent<SimpleHoverAndSelect>(true); } }

        public bool SilentlyCancelsWarpAttempsAtTheEnd { get { return false; } }

        /// <summary>
        /// Jams only when hasJammer is set; the radius is the larger of the collider radius and the
        /// area circle's x scale. With a collider of 2 and a scale of 3, a point 2.5 units away is
        /// jammed.
        /// </summary>
        public bool IsJamming(Vector2 point)
        {
            if (!hasJammer || transform == null) return false;

            CircleCollider2D collider = StarmapAreaCollider;
            float radiusCol = collider == null ? 0 : collider.radius;
            float radiusImg = starmapArea == null ? 0 : starmapArea.transform.localScale.x;
            float radius = Mathf.Max(radiusCol, radiusImg);

            return ((Vector2) transform.position - point).magnitude <= radius;
        }

        public bool DontLocalizeHint { get { return dontLocalizeHint; } }

        public bool IsSaveable { get { return isSaveable; } }

        public int SavegamePrefabId { get { return savegamePrefabId; } }

        /// <summary>
        /// Save/load only
        /// </summary>
        public int SavegameInstanceId { get; private set; }

        /// <summary>
        /// Hashes the object name and masks with int.MaxValue to clear the sign bit, so the id is
        /// never negative; a hash of -5 becomes 2147483643.
        /// </summary>
        [ContextMenu("Regen SavegamePrefabId")]
        private void RegenSavegamePrefabId()
        {
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        /// <summary>
        /// Both progress setters redraw on each write, so OnTriggerStay2D causes a redraw every
        /// frame while scanning.
        /// </summary>
        private float ScanProgress
        {
            get
            {
                return scanProgress;
            }
            set
            {
                scanProgress = value;
                UpdateStarmapVisuals();
            }
        }

        private float DiscoverProgress
        {
            get
            {
                return discoverProgress;
            }
            set
            {
                discoverProgress = value;
                UpdateStarmapVisuals();
            }
        }

        public bool LongRangeScanned
        {
            get
            {
                return longRangeScanned;
            }
            set
            {
                longRangeScanned = value;
                UpdateStarmapVisuals();
            }
        }

        /// <summary>
        /// Counts a natural beauty only on a false-to-true change, and only when player data for
        /// the local owner exists.
        /// </summary>
        public bool Visited
        {
            get
            {
                return visited;
            }
            set
            {
                if (naturalBeauty && !visited && value)
                {
                    PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                    if (playerData != null)
                        playerData.beautyMomentsCount++;
                }
                visited = value;
                UpdateStarmapVisuals();
            }
        }

        public bool Completed
        {
            get
            {
                return completed;
            }
            set
            {
                completed = value;
                UpdateStarmapVisuals();
            }
        }

        public bool Scanned { get { return ScanProgress >= 1; } }
        /// <summary>
        /// The getter checks only discovery. The setter writes discoverProgress directly, then sets
        /// ScanProgress through its property, so one redraw happens with both values at 1 or both
        /// at 0.
        /// </summary>
        public bool ScannedAndDiscovered
        {
            get
            {
                return DiscoverProgress >= 1;
            }
            set
            {
                discoverProgress = value ? 1 : 0;
                ScanProgress = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Marks the POI long-range scanned, which also shows its area circle.
        /// </summary>
        public void RevealFleet()
        {
            LongRangeScanned = true;
        }

        /// <summary>
        /// Matches by name alone, so a clone named "Base(Clone)" counts as an instance of any
        /// prefab named "Base".
        /// </summary>
        public bool IsInstanceOf(Object prefab)
        {
            return prefab != null && prefabName == prefab.name;
        }

        /// <summary>
        /// Takes the next id from SavegameManager's shared counter, which Load may later replace
        /// with the saved id, and invalidates the POI cache so lookups include this object.
        /// </summary>
        private void Awake()
        {
            prefabName = name.Replace("(Clone)", string.Empty);

            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;

            PerFrameCache.InvalidatePOICache();
        }

        /// <summary>
        /// Starts at -1; passed by reference to RandomizeGo in Start, written by Save and handed to
        /// LoadRandomizedGo by Load.
        /// </summary>
        private int seed = -1;

        /// <summary>
        /// Writes backing fields directly and then redraws once, instead of redrawing for each
        /// flag.
        /// </summary>
        private void Start()
        {
            SavegameManager.RandomizeGo(gameObject, ref seed);

            if (starmapOrbitLine != null)
            {
                var vs = VisualSettings.Instance;
                var dc = starmapOrbitLine.GetComponent<DrawCircle>();
                if (dc != null && vs != null) dc.color = vs.orbitLineColor;
            }

            if (isLongRangeScannedFromStart)
                longRangeScanned = true;

            if (isScannedFromStart)
            {
                longRangeScanned = true;
                discoverProgress = 1f;
                scanProgress = 1f;
            }

            UpdateStarmapVisuals();
        }

        /// <summary>
        /// True while the FSM is active and its current state name contains "Wait for player".
        /// </summary>
        public bool IsWaitingForPlayer { get { return Fsm.Active && Fsm.ActiveStateName.Contains("Wait for player"); } }

        /// <summary>
        /// Sets Visit is pending flag. When Fleet Internal radar shows it, Artifacts
        /// Fsm checks for this flag to auto-initiate battle mode
        /// </summary>
        public void SetVisitIsPending() { visitIsPending = true; }

        /// <summary>
        /// A "Player touch" collider marks a pending visit only while the FSM waits for the player;
        /// a "Sector radar" long-range scans only scannable POIs the player can see through
        /// stealth.
        /// </summary>
        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player touch"))
            {
                if (IsWaitingForPlayer)
                    SetVisitIsPending();
            }
            else if (collision.CompareTag("Sector radar") && isLongRangeScannable && CanSeeThroughStealth)
            {
                LongRangeScanned = true;
            }
        }

        /// <summary>
        /// Runs each frame a visible "Player radar" overlaps: first scan progress, then discover
        /// progress, each clamped to 1. At PoiScanSpeed 0.5 and 60 fps a frame adds about 0.0083,
        /// so scanning takes 2 seconds.
        /// </summary>
        public void OnTriggerStay2D(Collider2D collision)
        {
            if (collision.CompareTag("Player radar") && CanSeeThroughStealth)
            {
                if (ScanProgress < 1f)
                {
                    ScanProgress = Mathf.Clamp01(ScanProgress + WorldRules.PoiScanSpeed * Time.deltaTime);
                    // On the frame scanning completes, a non-empty discoverText plays the optional
                    // clip and leaves discovery at 0 for later frames; otherwise discovery jumps
                    // to 1 and that phase is skipped.
                    if (ScanProgress >= 1f)
                    {
                        if (!string.IsNullOrEmpty(discoverText))
                        {
                            if (discoverAudioClip != null)
                                AudioSource.PlayOneShot(discoverAudioClip);
                        }
                        else
                            DiscoverProgress = 1f;
                    }
                }
                else if (DiscoverProgress < 1f)
                {
                    DiscoverProgress = Mathf.Clamp01(DiscoverProgress + WorldRules.PoiDiscoverSpeed * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// With no player data everything is visible; otherwise stealthLevel must not exceed the
        /// detection level, so stealth 2 against detection 3 is visible.
        /// </summary>
        public bool CanSeeThroughStealth
        {
            get
            {
                var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                return pd == null || (pd != null && stealthLevel <= pd.CurrentStarmapStealthDetectionLevel);
            }
        }

        /// <summary>
        /// Stops the event flow by disabling the FSM component.
        /// </summary>
        public void End()
        {
            Fsm.enabled = false;
        }

        /// <summary>
        /// Writes the FSM string variable "text"; the next line writes the object variable
        /// "picture".
        /// </summary>
        public void SetFsmText(string text) { Fsm.FsmVariables.GetFsmString("text").Value = text; }
        public void SetFsmPicture(Sprite picture) { Fsm.FsmVariables.GetFsmObject("picture").Value = picture; }

        /// <summary>
        /// Clears any pending visit; during the battle check state it sets
        /// NotifyThatPlayerWarpedFlag, otherwise it sends "player warped" to the FSM.
        /// </summary>
        public void NotifyThatPlayerWarped()
        {
            visitIsPending = false;
            if (Fsm.ActiveStateName.Contains(BATTLE_CHECK_STATE_NAME))
                NotifyThatPlayerWarpedFlag = true;
            else
                Fsm.SendEvent("player warped");
        }

        /// <summary>
        /// Only set, never reset, within this class.
        /// </summary>
        public bool NotifyThatPlayerWarpedFlag { get; set; }
        /// <summary>
        /// Holds LoadFsm's result between Load and Link; Link consumes it and clears it.
        /// </summary>
        public GoLinker goLinker;

        /// <summary>
        /// Returns false without writing anything when the POI is not saveable. Each tag name here
        /// must match the one Load reads.
        /// </summary>
        public bool Save(string filePrefix)
        {
            if (!IsSaveable) return false;

            using (var w = SavegameManager.CreateWriter(filePrefix))
            {
                w.Write(SavegameInstanceId, "id");
                w.Write(transform, "transform");
                w.Write(seed, "seed");

                w.Write(displayName, "displayName");
                w.Write(displayNameIsLocalized, "displayNameIsLocalized");
                w.Write(name2, "name2");
                w.Write(name3, "name3");

                // Written only when the orbit line exists, and Load reads it under the same
                // condition, so the object must have the same structure when saving and loading.
                if (starmapOrbitLine != null)
                {
                    w.Write(starmapOrbitLine.activeSelf, "starmapOrbitLine.activeSelf");
                    var dc = starmapOrbitLine.GetComponent<DrawCircle>();
                    if (dc != null)
                        w.Write(dc.radius, "starmapOrbitLine.radius");
                    else
                        Debug.LogError(name + " orbit line doesn't have DrawCircle, prefab error. Ignoring for now");
                }

                if (StarmapAreaCollider != null)
                    w.Write(StarmapAreaCollider.radius, "approachCircle.radius");

                w.Write(scanProgress, "scanProgress");
                w.Write(discoverProgress, "discoverProgress");
                w.Write(longRangeScanned, "longRangeScanDone");
                w.Write(sectorText, "sectorText");
            
                w.Write(visitIsPending, "visitIsPending");
                w.Write(visited, "visited");
                w.Write(completed, "completed");
                w.Write(hasJammer, "hasJammer");

                // Saves the FSM first, then child objects, then the remaining components.
                SavegameManager.SaveFsm(w, Fsm);
                SavegameManager.SaveChildren(filePrefix, gameObject, w);
                SavegameManager.Save(filePrefix, w, gameObject);
            }
            return true;
        }

        /// <summary>
        /// Optional tags are checked with TagExists: a missing displayNameIsLocalized becomes
        /// false, while other missing tags keep the current values.
        /// </summary>
        public void Load(string filePrefix)
        {
            using (var r = SavegameManager.CreateReader(filePrefix))
            {
                if (r.TagExists("id"))
                    SavegameInstanceId = r.Read<int>("id");
                r.ReadComponent("transform", gameObject);
                seed = r.Read<int>("seed");
                SavegameManager.LoadRandomizedGo(gameObject, seed);

                displayName = r.Read<string>("displayName");
                displayNameIsLocalized = r.TagExists("displayNameIsLocalized") ? r.Read<bool>("displayNameIsLocalized") : false;
                name2 = r.Read<string>("name2");
                name3 = r.Read<string>("name3");
                sectorText = r.Read<string>("sectorText");

                if (starmapOrbitLine != null)
                {
                    starmapOrbitLine.SetActive(r.Read<bool>("starmapOrbitLine.activeSelf"));
                    var dc = starmapOrbitLine.GetComponent<DrawCircle>();
                    if (dc != null)
                    {
                        // Offsetting by the negative of this POI's local position puts the
                        // circle's centre back at the parent's origin when the POI is neither
                        // rotated nor scaled.
                        dc.transform.localPosition = -transform.localPosition;
                        dc.radius = r.Read<float>("starmapOrbitLine.radius");
                    }
                }

                if (StarmapAreaCollider != null)
                    StarmapAreaCollider.radius = r.Read<float>("approachCircle.radius");

                // Progress values are written to the backing fields without redrawing; one
                // UpdateStarmapVisuals follows later.
                scanProgress = r.Read<float>("scanProgress");
                discoverProgress = r.Read<float>("discoverProgress");
                longRangeScanned = r.Read<bool>("longRangeScanDone");

                if (r.TagExists("visitIsPending"))
                    visitIsPending = r.Read<bool>("visitIsPending");
                visited = r.Read<bool>("visited");
                completed = r.TagExists("completed") ? r.Read<bool>("completed") : completed;
                if (r.TagExists("hasJammer"))
                    hasJammer = r.Read<bool>("hasJammer");

                if (Fsm != null)
                    goLinker = SavegameManager.LoadFsm(r, Fsm);
            
                SavegameManager.LoadSecondaryComponents(r, gameObject);

                // Redraws after all fields and secondary components are loaded, but before the
                // child objects load.
                UpdateStarmapVisuals();

                SavegameManager.LoadChildren(filePrefix, gameObject, r);
            }
            // Invalidated again so cached POI lookups reflect the loaded state.
            PerFrameCache.InvalidatePOICache();
        }

        /// <summary>
        /// Must run after Load, since it uses and then clears goLinker.
        /// </summary>
        public void Link()
        {
            SavegameManager.LinkSecondaryComponents(gameObject);
            SavegameManager.LinkFsm(goLinker, Fsm);
            goLinker = null;
        }

        /// <summary>
        /// Plays the shared POI hover sound if an audio manager exists.
        /// </summary>
        public void OnHoverEnter()
        {
            var audio = SolretorAudioManager.Instance;
            if (audio != null) audio.PlayUiHoverSound(audio.defaultPoiHover);
        }

        public void OnHoverExit() { }

        /// <summary>
        /// Plays the shared POI select sound if an audio manager exists.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            var audio = SolretorAudioManager.Instance;
            if (audio != null) audio.PlayUiSound(audio.defaultPoiSelect);
        }

        /// <summary>
        /// Parents the player fleet to the given POI and moves it to the POI's centre; poi must not
        /// be null when a fleet exists.
        /// </summary>
        public static void LockFleet(POI poi)
        {
            var pf = PlayerFleet.Instance;
            if (pf != null)
            {
                pf.transform.SetParent(poi.transform);
                pf.transform.localPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Reparents the fleet to the transform tagged "Star" that FindUpwards returns, keeping its
        /// world position.
        /// </summary>
        public static void UnlockFleet()
        {
            var pf = PlayerFleet.Instance;
            if (pf != null)
            {
                var star = TransformUtil.FindUpwards(pf.transform, p => p.CompareTag("Star"));
                pf.transform.SetParent(star, true);
            }
        }

        /// <summary>
        /// Returns null if app is not in event mode
        /// </summary>
        public static POI Current { get { return SolretorShared.eventLockHolder as POI; } }
    }
}
