/*
 * Holds one ship's state and rules: health from damage tokens and modules, resource totals, power,
 * accuracy and evasion, crew task areas, and save and load. Each Update runs the one-time
 * after-spawn hook, shows the shield, advances self-destruct, and either handles death once or
 * sends crew to fight fire. Most values are recomputed on every read from the registered child
 * lists (modules, slots, damage tokens, crew), so nothing is cached here beyond the component
 * lookups. Saving writes named tags that Load reads back, and Load must be followed by one Link
 * call, which consumes the GoLinker that Load stored.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;

namespace SOLRETOR
{
  /// <summary>
  /// Unity adds an Ownership and a PlayMakerFSM when this component is added, so the Ownership
  /// accessor is called without null checks throughout.
  /// </summary>
  [RequireComponent(typeof(Ownership))]
  [RequireComponent(typeof(PlayMakerFSM))]
  public class Ship : MonoBehaviourExtended,
    IPrimaryLoadSave, IHoverMessageHandlers, IHasEvasion, ISelectHandler,
    IHasHealth, IUnlockableItem, ICanCheckIfPrefabInstance, IFireDamageReceiver,
    IHasDontLocalizeHint, IHasSavegamePrefabId
  {
    public const string TAG = "IntViewShip";
    public const string TAG_THRUSTER = "Ship thruster";
    /// <summary>
    /// Tags of child transforms marking task areas; TaskAreaToTag maps each TaskArea value except
    /// None to one of these five.
    /// </summary>
    public const string TAG_DefaultCrewSpawn = "Mothership crew default pos";
    public const string TAG_DefaultInitialMoveTo = "Mothership crew default move to";
    public const string TAG_ShopDock = "Mothership dock";
    public const string TAG_DefaultIntruderSpawn = "Mothership intruder default pos";
    public const string TAG_IntruderPreparationPos = "Intruder preparation pos";
    public const string TAG_UNIVERSAL_CONNECTOR = "Ship universal connector";
    public const string TAG_FUEL_CONNECTOR = "Ship fuel connector";
    public const string TAG_ORGANICS_CONNECTOR = "Ship organics connector";

    public Sprite menuSprite;
    public Sprite cutsceneSprite;
    public string displayName;

    [TextArea, Localized]
    public string description;


    public bool isUnlockedByDefault;

    [Tooltip("Text shown in game start ship selection if this ship is locked"), Localized]
    public string unlockText;

    [Tooltip("Text shown in item unlock panel"), Localized]
    public string unlockAnnouncementText;

    [Tooltip("Achievement for unlocking this ship")]
    public SteamAchievements.Enum unlockAchievement;

    [Tooltip("Achievement for winning the game with this ship. Also player must have started from the first sector")]
    public SteamAchievements.Enum winGameAchievement;
    public int winGameAchievementRequireSectorNumber = 1; // 0 is the first sector

    /// <summary>
    /// None has no tag, so TaskAreaToTag gives null for it.
    /// </summary>
    public enum TaskArea
    {
       None,
       DefaultCrewSpawn,
       DefaultInitialMoveTo,
       ShopDock,
       DefaultIntruderSpawn,
       IntruderPreparationPos
    }

    /// <summary>
    /// Crew positions are keyed by crewmember SavegameInstanceId and module on/off states by module
    /// SavegameInstanceId; SaveCrewPositions and SaveModulePower fill them, and LoadCrewPositions
    /// and LoadModulePower apply them.
    /// </summary>
    public class CrewAndPowerPreset
    {
      public Dictionary<int, Vector2> crewPosMap = new Dictionary<int, Vector2>();
      public Dictionary<int, bool> modulePowerMap = new Dictionary<int, bool>();
    }
    /// <summary>
    /// Exactly two presets: Save writes index 0 and 1 under separate tags and Load reads them back
    /// by index, so the list must keep two entries.
    /// </summary>
    public readonly List<CrewAndPowerPreset> crewAndPowerPresets = new List<CrewAndPowerPreset> { new CrewAndPowerPreset(), new CrewAndPowerPreset() };
    static string TaskAreaToTag(TaskArea taskArea)
    {
      switch (taskArea)
      {
        case TaskArea.DefaultCrewSpawn: return TAG_DefaultCrewSpawn;
        case TaskArea.DefaultInitialMoveTo: return TAG_DefaultInitialMoveTo;
        case TaskArea.ShopDock: return TAG_ShopDock;
        case TaskArea.DefaultIntruderSpawn: return TAG_DefaultIntruderSpawn;
        case TaskArea.IntruderPreparationPos: return TAG_IntruderPreparationPos;
        default: return null;
      }
    }

    public List<Transform> GetTaskAreas(TaskArea taskArea)
    {
      return TransformUtil.GetChildrenWithTag<Transform>(transform, TaskAreaToTag(taskArea));
    }

    /// <summary>
    /// A task area counts as occupied when it has any child transform. After a shuffle the first
    /// free one wins; if all are taken, the last one in shuffled order is returned, which is also
    /// random. Example: shuffled child counts 1, 0, 2 return the second area.
    /// </summary>
    public Transform GetRandomUnoccupiedTaskArea(TaskArea taskArea)
    {
      var taskAreas = GetTaskAreas(taskArea);
      SolretorUtil.Shuffle<Transform>(taskAreas);
      for (int i = 0; i < taskAreas.Count; i++)
      {
        // first unoccupied or last if no unoccupied found
        if ((taskAreas[i].childCount == 0) || i == taskAreas.Count - 1) return taskAreas[i];
      }
      // Reached only when the ship has no task areas with that tag.
      return transform;
    }



    /// <summary>
    /// Used only for ships not owned by Me; the Fleet getter reads PlayerFleet for the player's
    /// ship.
    /// </summary>
    Fleet fleet;

    /// <summary>
    /// Collects fractional fire damage between ApplyFireDamage calls until a whole point can be
    /// applied.
    /// </summary>
    float fireDmgBuffer;

    /// <summary>
    /// Base term of MaxHealth before module, slot and permanent-damage terms.
    /// </summary>
    public int MaxHealthAdd = 10;

    [Range(0, 1)]
    public float deflectChance = .05f;

    [Tooltip("How many seconds it takes to self destruct. If <=0 then this ship doesn't self destruct")]
    public float selfDestructTime = 16f;

    public string survivabilityText;
    public Shield shield;

    [Tooltip("Prefab (or a pool of prefabs) that is instantiated when player ship looses it's last Health point")]
    public GameObject explosionPool;

    [Tooltip("Prefab that is instantiated for player ship at the same time as 'warp' animation trigger is set. Optional")]
    public GameObject playerWarpPrefab;

    [Tooltip("Prefab that is instantiated for non-player ship at the same time as 'warp' animation trigger is set. Optional")]
    public GameObject nonPlayerWarpPrefab;

    public int asteroidDeflectionPercentAdd;
    public int evasionPercentAdd;
    public int accuracyPercentAdd;

    public int sectorRadarRangeAdd;
    public int starmapRadarRangeAdd;
    public int starmapStealthDetectionLevelMax;

    [Tooltip("Defines how much Fire.damagePerSecond received by this ship is neglected. 1 means that no fire damage is received")]
    [Range(0, 1)]
    public float fireResistance = 0.9f;

    [Tooltip("If set then all installed warp drives on enemy ship are constantly overloaded")]
    public bool disablesEnemyWarp;

    public ResourceValueGroup lootGet;

    public Transform damageTokensContainer;

    [Tooltip("If ship is owned by Me (player) then this bool controls whether exterior is shown or hidden")]
    public bool showExterior;

    public Transform statusVisualizersGroup;
    public ShipStatusVisualizers statusVisualizersPrefab;
    /// <summary>
    /// Created in OnEnable and destroyed in OnDisable.
    /// </summary>
    ShipStatusVisualizers statusVisualizersInstance;

    /// <summary>
    /// Set once when death is handled in Update, so the death block runs a single time; it also
    /// stops IsSelfDestructing.
    /// </summary>
    bool exploding;
    /// <summary>
    /// Stays -1 until Start passes it by ref to RandomizeGo; Save stores it and Load hands it to
    /// LoadRandomizedGo.
    /// </summary>
    int seed = -1;


    public bool dontLocalizeHint;

    [SerializeField]
    bool isSaveable = true;

    [HideInInspector]
    public int savegamePrefabId;

    /// <summary>
    /// The setter always writes the private field, but the getter ignores that field for a ship
    /// owned by Me. A player ship also gets null when no PlayerFleet instance exists.
    /// </summary>
    public Fleet Fleet
    {
      get
      {
        if (Ownership.GetOwner() == Ownership.Owner.Me)
        {
          var pf = PlayerFleet.Instance;
          return pf == null ? null : pf.Fleet;
        }
        else
        {
          return fleet;
        }
      }
      set
      {
        fleet = value;
      }
    }

    /// <summary>
    /// Instance name without Unity's "(Clone)" suffix, set in Awake and compared by IsInstanceOf.
    /// </summary>
    string prefabName;

    /// <summary>
    /// Last value of IsSelfDestructing, so DoSelfDestruct reacts only when it changes; saved and
    /// loaded so a running countdown is not restarted after a load.
    /// </summary>
    bool prevIsSelfDestructing;

    [NonSerialized]
    public CountdownTimer selfDestructTimer = new CountdownTimer();

    /// <summary>
    /// The counter starts at 1, so the IDoAfterShipSpawn hooks run on the second Update. The flag
    /// also gates IsSelfDestructing and is restored by Load.
    /// </summary>
    bool doAfterSpawnDone;
    int doAfterSpawnCounter = 1;

    public bool showModuleSummary = true;

    /// <summary>
    /// Each property builds its list on every access, and every loop below checks entries for null.
    /// </summary>
    public List<ModuleSlotRoot> ModuleSlotRoots => this.GetRegisteredChildren<ModuleSlotRoot>();
    public List<ShipModule> Modules => this.GetRegisteredChildren<ShipModule>();
    public List<Crewmember> Crewmembers => this.GetRegisteredChildren<Crewmember>();
    public List<DamageToken> DamageTokens => this.GetRegisteredChildren<DamageToken>();
    public List<Door> Doors => this.GetRegisteredChildren<Door>();

    /// <summary>
    /// Only non-permanent token damage is subtracted here, because permanent damage already lowers
    /// MaxHealth. Example: MaxHealth 20 with non-permanent tokens of 5 and 3 gives 12; the clamp
    /// keeps the result between 0 and MaxHealth.
    /// </summary>
    public int Health
    {
      get
      {
        var maxHealth = MaxHealth;
        var damage = 0;
        foreach (var dt in DamageTokens)
        {
          if (dt != null && !dt.isPermanent)
          {
            damage += dt.damage;
          }
        }
        return Mathf.Clamp(maxHealth - damage, 0, maxHealth);
      }
    }

    /// <summary>
    /// Without ironman, a player ship at 0 Health is not dead while MaxHealth stays above 0.
    /// </summary>
    public bool IsDead
    {
      get
      {
        var owner = Ownership.GetOwner();
        if (owner == Ownership.Owner.Me)
        {
          // Player ship
          bool ironman = WorldRules.Impermanent.ironman;
          // player dies if ironmode is active and it has 0 health
          // or if ironmode is disabled and it has 0 max health
          return ironman && Health <= 0 || !ironman && MaxHealth <= 0;
        }
        else
        {
          // Enemy ship
          return Health <= 0;
        }
      }
    }

    /// <summary>
    /// False before the after-spawn step, while exploding, once dead, or when selfDestructTime is 0
    /// or less. Otherwise true when no living crewmember with this ship's owner is aboard. Crew of
    /// another owner do not count, so a ship holding only intruders self-destructs.
    /// </summary>
    public bool IsSelfDestructing
    {
      get
      {
        if (selfDestructTime <= 0 || !doAfterSpawnDone || exploding || IsDead) return false;
        var myOwner = Ownership.GetOwner();
        return !Crewmembers.Exists(c => c != null && !c.IsDead && c.Ownership.GetOwner() == myOwner);
      }
    }

    public void Heal(int amount)
    {
      Heal(amount, DamageToken.RepairOrder.Random);
    }

    /// <summary>
    /// Negative amounts are logged and ignored rather than turned into damage. The repair order
    /// decides which tokens DamageToken.RemoveDamage takes away first.
    /// </summary>
    public void Heal(int amount, DamageToken.RepairOrder repairOrder)
    {
      if (amount < 0)
      {
        Debug.LogError("Heal amount negative (" + amount + "), use TakeDamage instead. Ship " + name);
        return;
      }
      DamageToken.RemoveDamage(amount, this, repairOrder);
    }

    public void TakeDamage(int amount)
    {
      if (amount < 0)
      {
        Debug.LogError("Damage amount negative (" + amount + "), use Heal instead. Ship " + name);
        return;
      }
      DamageToken.AddDamage(amount, this);
    }

    /// <summary>
    /// A custom token prefab on the hit is used when present. Fire can only start when the ship has
    /// a Fire component and the hit has a fire chance level. The percent from WorldRules is scaled
    /// to a fraction, e.g. 30 becomes 0.3.
    /// </summary>
    public void TakeDamage(ShootAtDamageDealer.Damage d, Vector2 hitPos)
    {
      if (d.DamageTokenPrefab != null)
      {
        DamageToken.AddDamage(d.shipDmg, this, d.DamageTokenPrefab, hitPos);
      }
      else
      {
        DamageToken.AddDamage(d.shipDmg, this, hitPos);
      }
      var fire = Fire;
      if (fire != null && d.fireChanceLevel != ShootAtDamageDealer.FireChanceLevel.None)
      {
        float percent = WorldRules.GetFireChancePercent(d.fireChanceLevel) * 0.01f;
        fire.SetFireAt(hitPos, d.damageAreaRadius, percent);
      }
    }

    public void TakeDamage(HandWeaponDamageDealer.Damage d, Vector2 hitPos)
    {
      DamageToken.AddDamage(d.shipDmg, this, hitPos);
    }

    /// <summary>
    /// At most one point lands per call, and the check runs before this call's amount is added.
    /// Example: resistance 0.5 and intensity 0.5 add 0.25 per call. The buffer reaches 1.25 after
    /// five calls, so the sixth call adds one point and leaves 0.25 plus 0.25 = 0.5.
    /// </summary>
    public void ApplyFireDamage(float intensity, Vector2 pos)
    {
      if (fireDmgBuffer > 1)
      {
        DamageToken.AddDamage(1, this, pos);
        fireDmgBuffer--;
      }
      fireDmgBuffer += Mathf.Clamp01(1f - fireResistance) * intensity;
    }

    /// <summary>
    /// Moves Health to the target through Heal, which uses the Random repair order, or through
    /// TakeDamage. Equal values do nothing.
    /// </summary>
    public void SetHealth(int value)
    {
      var curValue = Health;
      if (value > curValue)
      {
        Heal(value - curValue);
      }
      else if (value < curValue)
      {
        TakeDamage(curValue - value);
      }
    }

    /// <summary>
    /// Sums the base, modules that are unpacked or unpacking, and slot bonuses, then subtracts
    /// permanent token damage, flooring at 0. Example: base 10, an unpacked +5 module and a packed
    /// +5 module, a +2 slot and 3 permanent damage give 10 + 5 + 2 - 3 = 14.
    /// </summary>
    public int MaxHealth
    {
      get
      {
        int health = MaxHealthAdd;
        foreach (var module in Modules)
        {
          if (module != null)
          {
            if (!module.IsPacked || module.IsUnpacking)
            {
              health += module.maxHealthAdd;
            }
          }
        }
        foreach (var slotRoot in ModuleSlotRoots)
        {
          if (slotRoot != null)
          {
            var slot = slotRoot.Slot;
            if (slot != null)
            {
              health += slot.shipMaxHealthAdd;
            }
          }
        }
        foreach (var dt in DamageTokens)
        {
          if (dt != null && dt.isPermanent)
          {
            health -= dt.damage;
          }
        }

        return Mathf.Max(0, health);
      }
    }

    /// <summary>
    /// When MaxHealth is 0, Health is 0 as well and the float division gives NaN.
    /// </summary>
    public float NormalizedHealth
    {
      get
      {
        return (float)Health / (float)MaxHealth;
      }
    }

    public bool HasFullHealth { get { return Health >= MaxHealth; } }


    public bool IsExploding { get { return exploding; } }

    public bool DontLocalizeHint { get { return dontLocalizeHint; } }

    public bool IsSaveable { get { return isSaveable; } }

    public int SavegamePrefabId { get { return savegamePrefabId; } }
    public int SavegameInstanceId { get; private set; }

    /// <summary>
    /// Masking with int.MaxValue clears the sign bit, so the id is never negative.
    /// </summary>
    [ContextMenu("Regen SavegamePrefabId")]
    void RegenSavegamePrefabId()
    {
      savegamePrefabId = name.GetHashCode() & int.MaxValue;
    }

    public bool IsInstanceOf(UnityEngine.Object prefab)
    {
      return prefab != null && prefabName == prefab.name;
    }

    /// <summary>
    /// The shared counter is post-incremented, so each ship takes a distinct id; Load may overwrite
    /// it with the saved one. The AI starts disabled here.
    /// </summary>
    void Awake()
    {
      prefabName = name.Replace("(Clone)", string.Empty);
      SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
      exploding = false;
      if (AI != null) AI.enabled = false;
      PerFrameCache.InvalidateShipCache();
    }

    /// <summary>
    /// Fills seed through the ref parameter; a loaded ship replays the saved seed in Load.
    /// </summary>
    void Start()
    {
      SavegameManager.RandomizeGo(gameObject, ref seed);
    }

    /// <summary>
    /// Unity's overloaded == treats a destroyed object as null, so after OnDisable destroys the
    /// instance, the next OnEnable creates a new one.
    /// </summary>
    void OnEnable()
    {
      if (statusVisualizersInstance == null && statusVisualizersPrefab != null)
      {
        statusVisualizersInstance = Instantiate(statusVisualizersPrefab, statusVisualizersGroup);
      }
    }

    void OnDisable()
    {
      if (statusVisualizersInstance != null)
      {
        Destroy(statusVisualizersInstance.gameObject);
      }
    }

    /// <summary>
    /// Components are looked up through GetCachedComponent. Fire, Selectable, PowerDistributor, AI
    /// and Fsm are null-checked at their uses here.
    /// </summary>
    public PlayMakerFSM Fsm { get { return GetCachedComponent<PlayMakerFSM>(); } }
    public Ownership Ownership { get { return GetCachedComponent<Ownership>(); } }
    public Fire Fire { get { return GetCachedComponent<Fire>(); } }
    public HoverableShip Hoverable { get { return GetCachedComponent<HoverableShip>(); } }
    public Selectable Selectable { get { return GetCachedComponent<Selectable>(); } }
    public PowerDistributor PowerDistributor { get { return GetCachedComponent<PowerDistributor>(); } }
    public Collider2D Collider2D { get { return GetCachedComponent<Collider2D>(); } }
    public ShipAI AI { get { return GetCachedComponent<ShipAI>(); } }
    public Animator Animator { get { return GetCachedComponent<Animator>(); } }

    void Update()
    {
      // With the counter at 1, the first frame only decrements it. On the second frame the hooks
      // run, their objects are destroyed, and the counter falls to -1 so this block is skipped
      // afterwards.
      if (doAfterSpawnCounter >= 0)
      {
        // Give other Monobehaviours time to initialize themselves
        if (doAfterSpawnCounter == 0 && !doAfterSpawnDone)
        {
          var doAfterShipSpawns = this.GetRegisteredChildren<IDoAfterShipSpawn>();
          foreach (var doAfterShipSpawn in doAfterShipSpawns)
          {
            doAfterShipSpawn.DoAfterShipSpawn(this);
          }
          DestroyAll(doAfterShipSpawns);

          doAfterSpawnDone = true;
        }
        doAfterSpawnCounter--;
      }

      // The shield object is active only while it has points, and SetActive is called only when
      // the state changes.
      bool shieldVisible = shield.ShieldPoints > 0;
      if (shield.gameObject.activeSelf != shieldVisible)
      {
        shield.gameObject.SetActive(shieldVisible);
      }

      // Runs before the death check, so the kill from an expired countdown is handled in the same
      // frame.
      DoSelfDestruct();

      // Handles death once, guarded by exploding. shipsDestroyed on Me's player data goes up for
      // whichever ship dies here, including the player's own.
      if (IsDead)
      {
        if (!exploding)
        {
          if (Ownership.GetOwner() == Ownership.Owner.Me)
          {
            PlaymakerAction.GameSummaryPanel.PlayerDeathRelatedAchievementsCheck(this);
          }
          var playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
          if (playerData != null)
          {
            playerData.shipsDestroyed++;
          }
          var warpModule = UsableWarpModule;
          if (warpModule != null)
          {
            // reset warp charge state on death
            warpModule.CancelWarp();
          }
          // With an FSM, the explosion is left to the "start exploding" event and the object is
          // destroyed after 20 seconds; without one, it is deactivated and destroyed at once.
          if (Fsm != null)
          {
            Fsm.SendEvent("start exploding");
            Destroy(gameObject, 20f);
          }
          else
          {
            // just in case
            gameObject.SetActive(false);
            Destroy(gameObject);
          }
          // Cancels the current selection if this ship was selected, before the exploding flag is
          // set.
          var selectable = Selectable;
          bool isSelected = selectable != null && selectable.selected;
          if (isSelected)
          {
            var sm = SelectionManager.Instance;
            if (sm != null)
            {
              sm.Cancel();
            }
          }
          exploding = true;
        }
      }
      else
      {
        // Fire fighting runs only while the ship is alive.
        AiSendSomeoneToExtinguishFire();
      }
    }

    /// <summary>
    /// On the change to self-destructing, crew are notified and the timer restarts from
    /// selfDestructTime. The change back only records the new state. When selfDestructTimer.Update
    /// returns true, TakeDamage(Health) removes all remaining health.
    /// </summary>
    void DoSelfDestruct()
    {
      bool selfDestruct = IsSelfDestructing;
      if (prevIsSelfDestructing != selfDestruct)
      {
        if (selfDestruct)
        {
          var notifier = ComchannelTip.Instance;
          if (notifier != null)
          {
            notifier.NotifyAboutEnemySelfDestruct();
          }
          selfDestructTimer.Restart(selfDestructTime);
        }
        prevIsSelfDestructing = selfDestruct;
      }
      if (selfDestruct && selfDestructTimer.Update(1f))
      {
        // timer ticks now, just kill the ship
        TakeDamage(Health);
      }
    }

    /// <summary>
    /// Gives up when there is no fire, when the crew is warned of intruders or enemy ships, or when
    /// an awake fire officer or fire fighter already exists. Otherwise, among awake, controllable
    /// crew who can fight fire, are not doing an important move and whose target module is not
    /// important, it picks the one with the nearest fire spot by squared distance.
    /// </summary>
    void AiSendSomeoneToExtinguishFire()
    {
      var fire = Fire;
      if (fire == null || !fire.IsOnFire()) return;

      if (WarningsVisualizer.IntrudersOnBoardWarning || WarningsVisualizer.EnemyShipsPresentWarning)
      {
        // Do not fight fire when the crew is in danger
        return;
      }

      // Crew should fight fire by itself
      if (!Crewmembers.Exists(c => c != null && !c.Sleeping && (c.role == Crewmember.Role.FireOfficer || c.CurrentCmd == Crewmember.Command.FightFire)))
      {
        var spot = Vector2.zero;
        Crewmember closestFireFighter = null;
        float minSqrMagnitude = float.MaxValue;
        foreach (var crewmember in Crewmembers)
        {
          if (crewmember != null && !crewmember.Sleeping && !crewmember.IsDoingImportantMove && crewmember.IsControllable && crewmember.CanUseSkill(Crewmember.Skill.FightFire) && !CrewmemberAI.ModuleIsImportant(crewmember.TargetModule))
          {
            // The search radius covers the larger fire grid side, so FindClosest can reach any
            // cell from the crewmember.
            int gridRadius = Mathf.Max(fire.gridWidth, fire.gridHeight);
            if (fire.FindClosest(out spot, crewmember.transform.position, gridRadius))
            {
              float sqrMagnitude = (spot - (Vector2)crewmember.transform.position).sqrMagnitude;
              if (sqrMagnitude < minSqrMagnitude)
              {
                minSqrMagnitude = sqrMagnitude;
                closestFireFighter = crewmember;
              }
            }
          }
        }
        if (closestFireFighter != null)
        {
          closestFireFighter.FightFire(spot, false);
        }
      }
    }

    /// <summary>
    /// Clears the map first. Dictionary.Add throws if two crewmembers share a SavegameInstanceId.
    /// </summary>
    public void SaveCrewPositions(Dictionary<int, Vector2> crewPosMap)
    {
      crewPosMap.Clear();
      foreach (var crewmember in Crewmembers)
      {
        if (crewmember != null && crewmember.CanLoadSavePosition())
        {
          crewPosMap.Add(crewmember.SavegameInstanceId, crewmember.transform.position);
        }
      }
    }

    /// <summary>
    /// Crew with no saved entry stay where they are. A saved point on a module collider makes the
    /// crewmember operate that module, using the first collider returned; otherwise the crewmember
    /// walks to the point.
    /// </summary>
    public void LoadCrewPositions(Dictionary<int, Vector2> crewPosMap)
    {
      foreach (var crewmember in Crewmembers)
      {
        if (crewmember != null && crewmember.CanLoadSavePosition())
        {
          Vector2 pos;
          if (crewPosMap.TryGetValue(crewmember.SavegameInstanceId, out pos))
          {
            if (Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Module) > 0)
            {
              var m = SolretorShared.Colliders1[0].GetComponent<ShipModule>();
              crewmember.Operate(m, false, true);
            }
            else
            {
              crewmember.MoveTo(pos, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears the map first. Dictionary.Add throws on a duplicate module SavegameInstanceId.
    /// </summary>
    public void SaveModulePower(Dictionary<int, bool> modulePowerMap)
    {
      modulePowerMap.Clear();
      foreach (var module in Modules)
      {
        if (module != null && module.CanLoadSavePowerState())
        {
          modulePowerMap.Add(module.SavegameInstanceId, module.turnedOn);
        }
      }
    }

    /// <summary>
    /// Modules with no saved entry keep their current turnedOn state.
    /// </summary>
    public void LoadModulePower(Dictionary<int, bool> modulePowerMap)
    {
      foreach (var module in Modules)
      {
        bool isOnline;
        if (module != null && module.CanLoadSavePowerState() && modulePowerMap.TryGetValue(module.SavegameInstanceId, out isOnline))
        {
          module.turnedOn = isOnline;
        }
      }
    }

    public bool HasShield { get { return shield != null && shield.HasGenerators(null, false); } }
    /// <summary>
    /// Sums maxShieldAdd over unpacked modules only.
    /// </summary>
    public int MaxShieldPoints
    {
      get
      {
        int s = 0;
        foreach (var m in Modules)
        {
          if (m != null && !m.IsPacked)
          {
            s += m.maxShieldAdd;
          }
        }
        return s;
      }
    }
    // These helpers are subject to change
    public int SumResource(System.Func<ContainerModule, int> get)
    {
      int sum = 0;
      foreach (var m in Modules)
      {
        if (m != null && m.type == ShipModule.Type.Container && !m.IsPacked)
        {
          sum += get(m.Container);
        }
      }
      return sum;
    }
    /// <summary>
    /// Counts only unpacked container modules under this ship's transform. delta is the change
    /// wanted, and addOne and takeOne move one unit in one container.
    /// </summary>
    public int GiveOrTakeResource(int delta, System.Func<ContainerModule, bool> addOne, System.Func<ContainerModule, bool> takeOne)
    {
      // Module.IsPacked check can't be moved to helper function as it does not work on transform
      return ContainerModule.GiveOrTake(m => m != null && !m.IsPacked && m.Container != null && m.transform.IsChildOf(transform), delta, addOne, takeOne);
    }

    /// <summary>
    /// The setter passes the difference from the current total, e.g. Fuel 7 set to 10 gives delta
    /// 3. The resource properties below follow the same pattern.
    /// </summary>
    public int Fuel
    {
      get { return SumResource(c => c.Fuel); }
      set { GiveOrTakeResource(value - Fuel, c => c.AddOneFuel(), c => c.TakeOneFuel()); }
    }
    public int MaxFuel { get { return SumResource(c => c.MaxFuel); } }

    public int Organics
    {
      get { return SumResource(c => c.Organics); }
      set { GiveOrTakeResource(value - Organics, c => c.AddOneOrganics(), c => c.TakeOneOrganics()); }
    }
    public int MaxOrganics { get { return SumResource(c => c.MaxOrganics); } }

    public int Explosives
    {
      get { return SumResource(c => c.Explosives); }
      set { GiveOrTakeResource(value - Explosives, c => c.AddOneExplosives(), c => c.TakeOneExplosives()); }
    }
    public int MaxExplosives { get { return SumResource(c => c.MaxExplosives); } }

    public int Exotics
    {
      get { return SumResource(c => c.Exotics); }
      set { GiveOrTakeResource(value - Exotics, c => c.AddOneExotics(), c => c.TakeOneExotics()); }
    }
    public int MaxExotics { get { return SumResource(c => c.MaxExotics); } }

    public int Synthetics
    {
      get { return SumResource(c => c.Synthetics); }
      set { GiveOrTakeResource(value - Synthetics, c => c.AddOneSynthetics(), c => c.TakeOneSynthetics()); }
    }
    public int MaxSynthetics { get { return SumResource(c => c.MaxSynthetics); } }

    public int Metals
    {
      get { return SumResource(c => c.Metals); }
      set { GiveOrTakeResource(value - Metals, c => c.AddOneMetals(), c => c.TakeOneMetals()); }
    }
    public int MaxMetals { get { return SumResource(c => c.MaxMetals); } }



    /// <summary>
    /// Percent bonuses turn into a multiplier around 1 and never go below 0. Example: 10 plus
    /// module bonuses of 15 gives 1.25.
    /// </summary>
    public float Accuracy
    {
      get
      {
        int percent = accuracyPercentAdd;
        foreach (var m in Modules)
        {
          if (m != null)
          {
            percent += m.ShipAccuracyPercentBonus;
          }
        }
        return Mathf.Max(0f, 1f + (percent * 0.01f));
      }
    }

    /// <summary>
    /// Bonuses lower the factor: 30 percent gives 0.7, and 150 percent clamps to 0.
    /// </summary>
    public float Evasion
    {
      get
      {
        int percent = evasionPercentAdd;
        foreach (var m in Modules)
        {
          if (m != null)
          {
            percent += m.ShipEvasionPercentBonus;
          }
        }
        return Mathf.Max(0f, 1f - (percent * 0.01f));
      }
    }

    /// <summary>
    /// Only unpacked reactors that are on and working add capacity.
    /// </summary>
    public int PowerCapacity
    {
      get
      {
        int sum = 0;
        foreach (var m in Modules)
        {
          if (m != null && m.type == ShipModule.Type.Reactor && !m.IsPacked && m.TurnedOnAndIsWorking)
          {
            sum += m.Reactor.PowerCapacity;
          }
        }

        return sum;
      }
    }

    /// <summary>
    /// Counts every unpacked module's powerConsumed, whether or not it is turned on.
    /// </summary>
    public int PowerConsumed
    {
      get
      {
        int sum = 0;
        foreach (var m in Modules)
        {
          if (m != null && !m.IsPacked)
          {
            sum += m.powerConsumed;
          }
        }
        return sum;
      }
    }

    /// <summary>
    /// Reports the PowerDistributor's last produced power, or 0 when the ship has none.
    /// </summary>
    public int PowerUsefullyConsumedNow
    {
      get
      {
        var pd = PowerDistributor;
        if (pd == null) return 0;
        return pd.LastPowerProduced;
      }
    }

    /// <summary>
    /// Starting at -1 lets a reactor with 0 capacity still be chosen. On ties the first reactor
    /// found is kept; null if there are no unpacked reactors.
    /// </summary>
    public ReactorModule HighestPowerReactor
    {
      get
      {
        ReactorModule highest = null;
        int power = -1;
        foreach (var m in Modules)
        {
          if (m != null && m.type == ShipModule.Type.Reactor && !m.IsPacked)
          {
            var r = m.Reactor;
            if (r.PowerCapacity > power)
            {
              power = r.PowerCapacity;
              highest = r;
            }
          }
        }
        return highest;
      }
    }

    /// <summary>
    /// Scores each unpacked weapon as module damage per shot times magazine size, e.g. 3 x 4 = 12
    /// beats 10 x 1 = 10. Ties keep the first.
    /// </summary>
    public WeaponModule HighestDamageToModulesWeapon
    {
      get
      {
        WeaponModule highest = null;
        int dmg = -1;
        foreach (var m in Modules)
        {
          if (m != null && m.type == ShipModule.Type.Weapon && !m.IsPacked)
          {
            var w = m.Weapon;
            int c = w.projectileOrBeamPrefab.GetDamage(w).moduleDmg * w.magazineSize;
            if (c > dmg)
            {
              dmg = c;
              highest = w;
            }
          }
        }
        return highest;
      }
    }

    /// <summary>
    /// Returns the first warp module that is unpacked, at full health, has enough operators and
    /// power, and is not overloaded.
    /// </summary>
    public WarpModule UsableWarpModule
    {
      get
      {
        var m = Modules.Find(m2 => m2 != null && m2.type == ShipModule.Type.Warp && m2.HasFullHealth && !m2.IsPacked
          && m2.EnoughOps && m2.EnoughPower && !m2.IsOverloaded);
        return m == null ? null : m.Warp;
      }
    }

    /// <summary>
    /// Ignores health, power and overload, unlike UsableWarpModule.
    /// </summary>
    public bool HasInstalledWarpModule
    {
      get
      {
        return Modules.Exists(m2 => m2 != null && m2.type == ShipModule.Type.Warp && !m2.IsPacked);
      }
    }

    public void OnHoverEnter()
    {
			SolretorAudioManager ram = SolretorAudioManager.Instance;
			if (ram != null)
			{
				ram.PlayUiHoverSound(ram.defaultShipHover);
			}
		}

    public void OnHoverExit()
    {
    }

    public Sprite UnlockAnnouncementSprite { get { return menuSprite; } }

    public bool IsUnlockedByDefault { get { return isUnlockedByDefault; } }

    /// <summary>
    /// The headline is displayName as stored; only the announcement text goes through TT.
    /// </summary>
    public string UnlockAnnouncementHeadlineLocalized { get { return displayName; } }

    public string UnlockAnnouncementTextLocalized { get { return TT(unlockAnnouncementText); } }

    public SteamAchievements.Enum UnlockAchievement { get { return unlockAchievement; } }

    GameObject IUnlockableItem.gameObject { get { return gameObject; } }

    [ContextMenu("Unlock permanently")]
    public void UnlockPermanently()
    {
      PlaymakerAction.UnlockItem.Unlock(this);
    }

    public void OnSelect(BaseEventData eventData)
    {
			SolretorAudioManager ram = SolretorAudioManager.Instance;
			if (ram != null)
			{
				ram.PlayUiSound(ram.defaultShipSelect);
			}
		}

    /// <summary>
    /// Returns false without writing when isSaveable is off. Evasion and accuracy are stored under
    /// "dodgePercentAdd" and "toHitPercentAdd", and Load reads the same tags. The fleet reference,
    /// FSM and children are written after the fields.
    /// </summary>
    public bool Save(string filePrefix)
    {
      if (!IsSaveable) return false;

      using (var writer = SavegameManager.CreateWriter(filePrefix))
      {
        writer.Write(SavegameInstanceId, "id");
        writer.Write(transform, "transform");
        writer.Write(seed, "seed");
        writer.Write(displayName, "displayName");
        writer.Write(MaxHealthAdd, "maxHealthAdd");
        writer.Write(deflectChance, "deflectChance");
        writer.Write(asteroidDeflectionPercentAdd, "asteroidDeflectionPercentAdd");
        writer.Write(evasionPercentAdd, "dodgePercentAdd");
        writer.Write(accuracyPercentAdd, "toHitPercentAdd");
        writer.Write(sectorRadarRangeAdd, "sectorRadarRangeAdd");
        writer.Write(starmapRadarRangeAdd, "starmapRadarRangeAdd");
        writer.Write(starmapStealthDetectionLevelMax, "starmapStealthDetectionLevelMax");
        writer.Write(lootGet, "loot");
        writer.Write(doAfterSpawnDone, "doAfterSpawnDone");
        writer.Write(shield != null ? shield.ShieldPoints : 0, "shieldPoints");
        writer.Write(prevIsSelfDestructing, "prevIsSelfDestructing");
        writer.Write(selfDestructTimer.value, "selfDestructTimer");
        writer.Write(crewAndPowerPresets[0].crewPosMap, "crewPosMap");
        writer.Write(crewAndPowerPresets[0].modulePowerMap, "modulePowerMap");
        writer.Write(crewAndPowerPresets[1].crewPosMap, "crewPosMap2");
        writer.Write(crewAndPowerPresets[1].modulePowerMap, "modulePowerMap2");
        GoLinker.SaveGoRef(writer, Fleet, "fleet");

        SavegameManager.SaveFsm(writer, Fsm);
        SavegameManager.SaveChildren(filePrefix, gameObject, writer);
        SavegameManager.Save(filePrefix, writer, gameObject);
      }
      return true;
    }

    /// <summary>
    /// Set by Load and consumed by Link, which clears it, so each Link needs a Load before it.
    /// </summary>
    GoLinker goLinker;

    /// <summary>
    /// Each optional tag is checked before reading. Without "id", the id from Awake stays. Without
    /// "loot", the old separate loot tags are read. Shield points are applied only when a shield
    /// exists. One "selfDestructTimer" check guards both self-destruct fields.
    /// </summary>
    public void Load(string filePrefix)
    {
      using (var reader = SavegameManager.CreateReader(filePrefix))
      {
        if (reader.TagExists("id"))
        {
          SavegameInstanceId = reader.Read<int>("id");
        }
        reader.ReadComponent("transform", gameObject);
        seed = reader.Read<int>("seed");
        SavegameManager.LoadRandomizedGo(gameObject, seed);
        displayName = reader.Read<string>("displayName");
        MaxHealthAdd = reader.Read<int>("maxHealthAdd");
        deflectChance = reader.Read<float>("deflectChance");
        asteroidDeflectionPercentAdd = reader.Read<int>("asteroidDeflectionPercentAdd");
        evasionPercentAdd = reader.Read<int>("dodgePercentAdd");
        accuracyPercentAdd = reader.Read<int>("toHitPercentAdd");
        sectorRadarRangeAdd = reader.Read<int>("sectorRadarRangeAdd");
        starmapRadarRangeAdd = reader.Read<int>("starmapRadarRangeAdd");
        starmapStealthDetectionLevelMax = reader.Read<int>("starmapStealthDetectionLevelMax");
        if (reader.TagExists("loot"))
        {
          lootGet = reader.Read<ResourceValueGroup>("loot");
        }
        else
        {
          // backwards compatibility
          lootGet.credits = reader.Read<int>("lootCredits");
          lootGet.fuel = reader.Read<int>("lootFuel");
          lootGet.organics = reader.Read<int>("lootOrganics");
          lootGet.explosives = reader.Read<int>("lootExplosives");
          lootGet.exotics = reader.Read<int>("lootExotics");
          lootGet.synthetics = reader.Read<int>("lootSynthetics");
          lootGet.metals = reader.Read<int>("lootMetals");
        }
        doAfterSpawnDone = reader.Read<bool>("doAfterSpawnDone");
        if (reader.TagExists("shieldPoints") && shield != null)
        {
          shield.ShieldPoints = reader.Read<int>("shieldPoints");
        }
        if (reader.TagExists("selfDestructTimer"))
        {
          prevIsSelfDestructing = reader.Read<bool>("prevIsSelfDestructing");
          selfDestructTimer.value = reader.Read<float>("selfDestructTimer");
        }
        // One tag check guards both presets, so the second preset's tag must be present whenever
        // the first is.
        if (reader.TagExists("crewPosMap"))
        {
          crewAndPowerPresets[0].crewPosMap = reader.ReadDictionary<int, Vector2>("crewPosMap");
          crewAndPowerPresets[1].crewPosMap = reader.ReadDictionary<int, Vector2>("crewPosMap2");
        }
        if (reader.TagExists("modulePowerMap"))
        {
          crewAndPowerPresets[0].modulePowerMap = reader.ReadDictionary<int, bool>("modulePowerMap");
          crewAndPowerPresets[1].modulePowerMap = reader.ReadDictionary<int, bool>("modulePowerMap2");
        }

        goLinker = SavegameManager.LoadFsm(reader, Fsm);
        goLinker.LoadGoRef(reader, "fleet");

        SavegameManager.LoadSecondaryComponents(reader, gameObject);
        SavegameManager.LoadChildren(filePrefix, gameObject, reader);

        // Saves older than version 0.54 make every slot root instantiate its slot again.
        var vers = GameVersionManager.SaveVersion;
        if (vers.major == 0 && vers.minor < 54)
        {
          foreach (var mr in ModuleSlotRoots)
          {
            mr.SlotCreator.DoInstantiate();
          }
        }
      }
      PerFrameCache.InvalidateShipCache();
    }

    /// <summary>
    /// Links the fleet reference, then destroys the IDoAfterShipSpawn children so they do not run
    /// after a load. Calling it twice after one Load throws, because goLinker is null by then.
    /// </summary>
    public void Link()
    {
      Fleet = goLinker.LinkGoRef<Fleet>("fleet");
      // Module links to ship on load, this messes up the doAfterShipSpawn solution
      // Destroy these objects. We don't want them to awake and get links
      var doAfterShipSpawns = this.GetRegisteredChildren<IDoAfterShipSpawn>();
      DestroyAll(doAfterShipSpawns);

      SavegameManager.LinkSecondaryComponents(gameObject);
      SavegameManager.LinkFsm(goLinker, Fsm);
      goLinker = null;
    }

    /// <summary>
    /// Renames only later duplicates, in list order. The first repeat of "Hawk" gains " I" and
    /// becomes "Hawk I"; if that is taken too, a name ending in " I" gets another "I", giving "Hawk
    /// II". displayName is changed on the ships themselves.
    /// </summary>
    public static void EnsureUniqueNames(List<Ship> ships)
    {
      var names = new List<string>();
      foreach (var ship in ships)
      {
        if (ship != null)
        {
          while (names.Contains(ship.displayName))
          {
            if (!ship.displayName.EndsWith(" I"))
            {
              ship.displayName += " ";
            }
            ship.displayName += "I";
          }
          names.Add(ship.displayName);
        }
      }
    }
  }
}
