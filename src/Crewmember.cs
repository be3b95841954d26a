/*
 * Models one ship crewmember as a Unity component whose behaviour runs through a PlayMaker state
 * machine. Command methods write global FSM variables and send an event, while properties read the
 * machine's active state and its local "target" variables back. Each Update keeps the crew
 * registered with its parent Ship and runs the dying sequence. While alive, it also handles
 * leaving at a shop, space-pod flight and welding into a hull, navigation speed, rotating status
 * messages, waking up, social bubbles, and per-distance resource use with hunger damage. Save
 * writes tagged fields through ES2; Load reads them back and keeps a GoLinker so that Link, called
 * afterwards, can resolve saved object references and the FSM.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;

namespace SOLRETOR
{
	/// <summary>
	/// Ownership and PlayMakerFSM are required because many members call Ownership.GetOwner() or
	/// use Fsm without first checking for null.
	/// </summary>
	[RequireComponent(typeof(Ownership))]
	[RequireComponent(typeof(PlayMakerFSM))]
	public class Crewmember : MonoBehaviourExtended,
		IHasDisplayNameLocalized, IHasStatusString, IFireDamageReceiver,
		IPrimaryLoadSave, IHoverMessageHandlers, UnityEngine.EventSystems.ISelectHandler,
		IResourcesPerDistance, IHasHealth, ICanCheckIfPrefabInstance, IBuyable,
		IHasSavegamePrefabId, IHasRandomizedCrewmemberNonSavegameFields, IHasDontLocalizeHint
	{
		/// <summary>
		/// Compared with CompareTag by CacheTargetGoComponentsIfNeeded, InSight and its hit loop to
		/// recognise crew objects.
		/// </summary>
		public const string TAG = "Crewmember";

		public Type type;
		public Role role = Role.None;

		public enum Type { None, Regular, Pet, Drone }
		/// <summary>
		/// Regular and Drone crew take commands; Pets do not.
		/// </summary>
		public bool IsControllable { get { return type == Type.Regular || type == Type.Drone; } }
		/// <summary>
		/// Drones are excluded here and also in CanLevelUpSkillByOne, so they can never spend skill
		/// points.
		/// </summary>
		public bool IsTrainable { get { return type == Type.Regular || type == Type.Pet; } }

		/// <summary>
		/// True for a plain Move order, or for Operate when the target module is a Medbay.
		/// Operating any other module, or operating with no module target, does not count.
		/// </summary>
		public bool IsDoingImportantMove
		{
			get
			{
				if (CurrentCmd == Command.Move)
					return true;
				if (CurrentCmd == Command.Operate)
				{
					ShipModule module = TargetModule;
					if (module != null && module.type == ShipModule.Type.Medbay)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Written by Save through GoLinker.SaveGoRef and restored in Link from the reference
		/// collected during Load.
		/// </summary>
		[NonSerialized] public GameObject previousTargetGo; // used by some FSM states to store transition

		// Skills
		[Serializable]
		public class Skills
		{
			/// <summary>
			/// Raw skill levels. CanLevelUpSkillByOne stops raising any of them past 10, and
			/// GetEffectiveSkill reduces every positive level to 1 while the crew is Hungry.
			/// </summary>
			public int repair;
			public int bridge;
			public int sensor;
			public int gunnery;
			public int shield;
			public int firefight;
			public int handWeapon;
			public int gardening;
			public int science;
			public int warp;
		}

		// Some crew related params come from WorldRules, here are overrides for them
		[Serializable]
		public class Overrides
		{
			/// <summary>
			/// Read by WakeUpTime; zero or a negative value falls back to the WorldRules setting.
			/// </summary>
			[Tooltip("If >0 then this is used instead of WorldRules.CrewWakeUpTime")]
			public float wakeUpTime;
		}

		/// <summary>
		/// Operate and Repair set a role when updateRoleToo is true, through GetRoleFromIOperatable
		/// or RepairOfficer. FireOfficer, SecurityOfficer and Intruder are not produced by those
		/// paths. StartWeldingIn checks for Intruder and SecurityOfficer.
		/// </summary>
		public enum Role
		{
			None = 0,
			FireOfficer = 1,
			RepairOfficer = 2,
			SecurityOfficer = 3,
			Bridge = 4,
			Sensor = 5,
			Weapon = 6,
			PointDefence = 7,
			Shield = 8,
			Garden = 9,
			Intruder = 10,
			Research = 11,
			Warp = 12,
			Cryosleep = 13,
			Train = 14
		}

		/// <summary>
		/// Presence has no stored field: GetSkill reports it as 1 for every crew, and
		/// CanLevelUpSkillByOne refuses it.
		/// </summary>
		public enum Skill { None, Bridge, Gunnery, HandWeapon, Repair, Presence, Garden, Sensor, Shield, FightFire, Science, Warp }

		// public
		[NonSerialized] public bool dontRandomizeDisplayName; // displayName is saved/loaded
		[NonSerialized] public bool dontRandomizeDescription; // description is saved/loaded
		[NonSerialized] public bool dontRandomizeColor; // color fields are not saved/loaded if this is true

		public string displayName = "Crewmember";
		[Localized] public string description = ""; // this is used ingame when showing crew trainer and that's all

		/// <summary>
		/// Start passes this text, together with dieMessagePool, to
		/// Pool&lt;string&gt;.TakeRandomItem as the fallback. UpdateDying writes the result to the
		/// log for crew owned by Me.
		/// </summary>
		[Tooltip("Log message shown when Player crew dies. {0} is replaced with crew name")]
		[Localized] public string dieMessage = "RIP {0}";

		[Tooltip("A pool of log messages shown when Player crew dies. {0} is replaced with crew name. Overrides dieMessage")]
		[Localized] public StringPool dieMessagePool;

		/// <summary>
		/// Consumed by UpdateMsgs through SolretorUtil.DoWithChancePerMinute, which keeps its
		/// schedule in nextIdleMsgTime. That field is written and read by Save and Load, as are the
		/// dream and operating counterparts.
		/// </summary>
		[Tooltip("Defines how often a new idleMsg is taken from idleMsgs pool")]
		public float newIdleMsgChancePerMinute = 0.6f;
		[Tooltip("Idle status message that is used when there is no pool set")]
		[Localized] public string idleMsg = "Idle";
		[Localized] public StringPool idleMsgs;
		float nextIdleMsgTime = 0;

		[Tooltip("Defines how often a new dreamMsg is taken from dreamMsgs pool")]
		public float newDreamMsgChancePerMinute = 0.4f;
		[Tooltip("Dream status message that is used when there is no pool set")]
		[Localized] public string dreamMsg = "Dreaming";
		[Localized] public StringPool dreamMsgs;
		float nextDreamMsgTime = 0;

		[Tooltip("Defines how often a new operatingMsg is taken from operatingMsgs pool")]
		public float newOperatingMsgChancePerMinute = 0.4f;
		[Tooltip("Operating module status message that is used when there is no pool set")]
		[Localized] public string operatingMsg = "Operating module";
		[Localized] public StringPool operatingMsgs;
		float nextOperatingMsgTime = 0;

		/// <summary>
		/// Base speed. EffectiveMoveSpeed scales it, and a value of 0 makes CanAcceptCommand refuse
		/// Move.
		/// </summary>
		public float moveSpeed = 1.0f;

		public MultipartAvatar avatar;

		[Tooltip("Sprite renderer that gets avatar.color")]
		public SpriteRenderer coloredSpriteRenderer;
		[Tooltip("Sprite renderer that gets avatar.color2")]
		public SpriteRenderer coloredSpriteRenderer2;

		public Transform handTransform;

		// Skills
		public Skills skills;

		[Tooltip("Some crew related params come from WorldRules, here are overrides for them")]
		public Overrides overrides;

		/// <summary>
		/// Each successful LevelUpSkillByOne spends one point; at zero no skill can be raised.
		/// </summary>
		public int unusedSkillPoints = 0;

		public AudioClip cantAcceptCommandAudio;

		/// <summary>
		/// A null target becomes Vector2.zero; otherwise the target's world position is reduced to
		/// 2D before the general overload runs.
		/// </summary>
		public bool CanAcceptCommand(Command cmd, GameObject cmdTargetGo)
		{
			return CanAcceptCommand(cmd, cmdTargetGo != null ? (Vector2)cmdTargetGo.transform.position : Vector2.zero, cmdTargetGo);
		}

		/// <summary>
		/// Dead crew refuse everything. Attack needs a hand weapon prefab and a positive HandWeapon
		/// level. Move needs a positive effective speed. Repair needs a crew-repairable target and
		/// an effective Repair level above zero, so a Hungry crew with any repair level still
		/// qualifies. Operate defers to the target's IsCrewOperatable. FightFire needs the skill.
		/// None, Idle and Guard fall to the default and are accepted.
		/// </summary>
		public bool CanAcceptCommand(Command cmd, Vector2 cmdTargetPos, GameObject cmdTargetGo)
		{
			if (IsDead)
				return false;

			switch (cmd)
			{
				case Command.Attack: return handWeaponPrefab != null && CanUseSkill (Skill.HandWeapon);
				case Command.Move: return this.EffectiveMoveSpeed > 0;
				case Command.Repair:
					IRepairable repairable = cmdTargetGo
						? cmdTargetGo.GetComponent (typeof(IRepairable)) as IRepairable
						: null;
					// The `as` cast yields null when GetComponent found nothing, and the
					// is-UnityEngine.Object test then fails, so a target without IRepairable is
					// refused.
					return repairable is UnityEngine.Object
					&& repairable.IsCrewRepairable
					&& this.GetEffectiveSkill (Skill.Repair) > 0;
				case Command.Operate:
					IOperatable op = cmdTargetGo
						? cmdTargetGo.GetComponent (typeof(IOperatable)) as IOperatable
						: null;
					return op is UnityEngine.Object
					&& op.IsCrewOperatable (this);
				case Command.FightFire:
					return CanUseSkill(Skill.FightFire);
				default: return true;
			}
		}

		/// <summary>
		/// Written by SetCurrentCmd and by the instant paths of Operate and Repair. Load restores
		/// it and maps Guard to Idle. It is read by EffectiveMoveSpeed, the NavAgent stopping
		/// distance, IsDoingImportantMove and the socialising check.
		/// </summary>
		public Command CurrentCmd { get; private set; }
		public void SetCurrentCmd(Command cmd)
		{
			CurrentCmd = cmd;
		}

		public enum Command { None, Idle, Move, Guard, Attack, Repair, Operate, FightFire }

		public string DisplayNameLocalized { get { return displayName; } }

		/// <summary>
		/// Marks the color as chosen by setting dontRandomizeColor before applying it. Only
		/// avatar.color and coloredSpriteRenderer change here; color2 and coloredSpriteRenderer2
		/// keep their values, unlike in Load, which updates both renderers.
		/// </summary>
		public void SetColor(Color crewColor)
		{
			dontRandomizeColor = true;
			avatar.color = crewColor;
			if(coloredSpriteRenderer != null)
				coloredSpriteRenderer.color = avatar.color;
		}

		public MultipartAvatar Avatar { get { return avatar; } set { avatar = value; } }

		/// <summary>
		/// Does nothing on set, and returns null on get, when no Animator component is present.
		/// </summary>
		public RuntimeAnimatorController AnimController
		{
			get { return Animator != null ? Animator.runtimeAnimatorController : null; }
			set { if (Animator != null) Animator.runtimeAnimatorController = value; }
		}

		public HandWeapon handWeaponPrefab;
		public HandWeapon HandWeaponPrefab { get { return handWeaponPrefab; } set { handWeaponPrefab = value; } }

		[Header("Other")]
		[SerializeField] int health = 10; // mutable fields are not serialized, but savegames shouldn't change this class in the public SDK
		[SerializeField] int maxHealth = 10;

		[Tooltip("If zero then crew prefab is destroyed immediately when its health goes to zero. If >0 then crew Die animation (state=7) is triggered and prefab will be destroyed after destroyDelay seconds")]
		public float destroyDelay = 5;
		/// <summary>
		/// GetAnimState picks the reload animation variants until this timer ReachedZero. Its value
		/// is written and read by Save and Load.
		/// </summary>
		public CountdownTimer weaponReloadTimer = new CountdownTimer();
		public int costCreditsInShop = 100;
		/// <summary>
		/// Stays -1 until Randomize passes it by reference to SavegameManager.RandomizeGo. Save
		/// writes the resulting seed, and Load replays it through LoadRandomizedGo.
		/// </summary>
		[NonSerialized] public int seed = -1;

		[SerializeField] bool isSaveable = true; // mutable fields are not serialized, but savegames shouldn't change this class in the public SDK

		/// <summary>
		/// Bubble states that cannot replace another bubble already set earlier in the same
		/// rendered frame; see the BubbleState setter.
		/// </summary>
		static readonly CrewStatusVisualizers.BubbleState[] lessImportantBubbleStates =
		{
			CrewStatusVisualizers.BubbleState.None,
			CrewStatusVisualizers.BubbleState.FinishedFirefighting,
			CrewStatusVisualizers.BubbleState.FinishedOperations,
			CrewStatusVisualizers.BubbleState.FinishedRepairs
		};

		/// <summary>
		/// Starts at -1 so the first assignment is treated as the first one of its frame.
		/// </summary>
		int lastBubbleStateSetFrame = -1;

		public int CostCredits { get { return costCreditsInShop; } }
		/// <summary>
		/// Packs the price into the upper bits and the low 16 bits of SavegamePrefabId below it, so
		/// comparing two values compares cost first. For example, cost 100 and id 0x12345 give (100
		/// &lt;&lt; 16) | 0x2345 = 6553600 + 9029 = 6562629.
		/// </summary>
		public int PositionInShop { get { return (costCreditsInShop << 16) | (SavegamePrefabId & 0x0000ffff); } }

		UnityEngine.GameObject IBuyable.gameObject { get { return gameObject; } }

		/// <summary>
		/// Parks the crew in the shop: it is deactivated, left unowned, parented under the shop's
		/// crew container and moved to x = 20000, and then its FSM gets "assign to store".
		/// </summary>
		public void BuyableAssignToStore(Shop shop)
		{
			gameObject.SetActive(false);
			Ownership.SetOwner(Ownership.Owner.None);
			transform.parent = shop.buyableCrewContainer;
			transform.position = new Vector3(20000, 0, 0);
			this.Fsm.SendEvent("assign to store");
		}

		/// <summary>
		/// Uses the default spawn and initial-move task areas, then registers with the parent Ship.
		/// </summary>
		public void BuyableAssignToShip(Ship ship)
		{
			BuyableAssignToShip(ship, Ship.TaskArea.DefaultCrewSpawn, Ship.TaskArea.DefaultInitialMoveTo);
			this.RegisterWithParent<Ship, Crewmember>(false);
		}

		/// <summary>
		/// Activates the crew and gives it the ship's owner. With a spawn area, it is parented to a
		/// random unoccupied task area of that kind and placed at its origin with unit scale;
		/// without one, the transform is left unchanged. With a move-to area it walks to a random
		/// spot of that kind, and sends no command when the ship has none of those. With no move-to
		/// area it is sent to Idle.
		/// </summary>
		public void BuyableAssignToShip(Ship ship, Ship.TaskArea spawnArea, Ship.TaskArea initialMoveToArea)
		{
			gameObject.SetActive(true);
			Ownership.SetOwner(ship.Ownership.GetOwner());

			if (spawnArea != Ship.TaskArea.None)
			{
				transform.parent = ship.GetRandomUnoccupiedTaskArea(spawnArea);
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;
			}

			if (initialMoveToArea != Ship.TaskArea.None)
			{
				List<Transform> transforms = ship.GetTaskAreas(initialMoveToArea);
				if (transforms.Count > 0)
					MoveTo(transforms.RandomElement().position, false);
			}
			else
				Idle(false);
		}

		/// <summary>
		/// None and Presence cannot be raised. Any other skill needs a non-drone crew, a spare
		/// point and a current level below 10, so a level of 9 can reach 10 but no higher.
		/// </summary>
		public bool CanLevelUpSkillByOne(Skill skill)
		{
			if (skill == Skill.Presence || skill == Skill.None)
				return false;

			int skillValue = GetSkill(skill);

			return (
				type != Type.Drone
				&& this.unusedSkillPoints > 0
				&& skillValue < 10
				);
		}

		/// <summary>
		/// The point is spent before the switch. Each of the ten skills that CanLevelUpSkillByOne
		/// accepts has its own case.
		/// </summary>
		public bool LevelUpSkillByOne(Skill skill)
		{
			if (!CanLevelUpSkillByOne(skill))
				return false;

			unusedSkillPoints -= 1;

			switch (skill)
			{
				case Skill.Bridge: skills.bridge++; return true;
				case Skill.Sensor: skills.sensor++; return true;
				case Skill.Gunnery: skills.gunnery++; return true;
				case Skill.Shield: skills.shield++; return true;
				case Skill.Repair: skills.repair++; return true;
				case Skill.FightFire: skills.firefight++; return true;
				case Skill.HandWeapon: skills.handWeapon++; return true;
				case Skill.Garden: skills.gardening++; return true;
				case Skill.Science: skills.science++; return true;
				case Skill.Warp: skills.warp++; return true;
			}
			return false;
		}

		/// <summary>
		/// Applies WorldRules.CrewMoveSpeedMultiplierIfGood when PerFrameCache reports a good
		/// situation and the command is not Idle. For example, moveSpeed 1.0 with a multiplier of
		/// 1.5 gives 1.5; when Idle it stays 1.0.
		/// </summary>
		public float EffectiveMoveSpeed
		{
			get
			{
				float speedMul = (PerFrameCache.IsGoodSituation && CurrentCmd != Command.Idle) ?
					               WorldRules.CrewMoveSpeedMultiplierIfGood : 1;
				return moveSpeed * speedMul;
			}
		}

		// IHasHealth
		public int Health { get { return health; } }
		/// <summary>
		/// Zero or less counts as dead. UpdateDying reacts to this on the next Update.
		/// </summary>
		public bool IsDead { get { return health <= 0; } }
		public int MaxHealth
		{
			get { return maxHealth; }
			// Shifts current health by the same amount as the maximum, then clamps it into 0..new
			// maximum. At 7/10, raising the maximum to 12 gives 9/12, and lowering it to 5 gives
			// 2/5.
			set { health = Mathf.Clamp(health + (value - maxHealth), 0, value); maxHealth = value; }
		}
		public bool HasFullHealth { get { return health >= maxHealth; } }
		public void TakeDamage(int amount)
		{
			// In a tutorial MainQuest, crew owned by Me cannot fall below 1 health, so damage
			// cannot kill them there. A negative amount raises health, capped at maxHealth.
			int minHealthAllowed = (MainQuest.Instance != null && MainQuest.Instance.isTutorial
				&& Ownership.GetOwner() == Ownership.Owner.Me) ? 1 : 0;
			health = Mathf.Clamp(health - amount, minHealthAllowed, maxHealth);
			// While a space pod is deployed, the pod is told through OnCrewDied once health
			// reaches zero.
			if (health <= 0 && spacePodInstance != null)
				spacePodInstance.OnCrewDied();
		}

		/// <summary>
		/// Reports the death to the owner's PlayerData, with a starvation reason, right after the
		/// damage that kills.
		/// </summary>
		void TakeHungerDamage(int amount)
		{
			TakeDamage(amount);
			if (IsDead)
			{
				PlayerData ownerPlayer = PerFrameCache.FindPlayerData(Ownership.GetOwner());
				if (ownerPlayer != null)
					ownerPlayer.ReportCrewDead(SavegameInstanceId, CrewmemberRecord.Status.Died, tt("Died of starvation"));
			}
		}

		public void TakeDamage(ShootAtDamageDealer.Damage dd, Vector2 hitPos)
		{
			int crewDmg;
			// WorldRules turns dd.crewDmgLevel into a hit chance in percent and a damage amount.
			// The hit lands only when a random value is below percent / 100; for example, 25
			// percent hits when SolretorRandom.value is under 0.25.
			float percent = WorldRules.GetCrewDamagePercentAndDamage(out crewDmg, dd.crewDmgLevel);

			if (crewDmg > 0 && SolretorRandom.value < (percent * 0.01f))
			{
				TakeDamage(crewDmg);
				TriggerHitAnim();
			}
		}
		/// <summary>
		/// Hand-weapon damage applies d.crewDmg whenever it is positive and plays the hit
		/// animation. Afterwards, a dead crew is reported to its owner as killed by hostile crew.
		/// </summary>
		public void TakeDamage(HandWeaponDamageDealer.Damage d, Vector2 hitPos)
		{
			// hard coded max distance check doesn't make sense here because recently shot HandWeapon
			// doesn't have this far reach anymore

			int crewDmg = d.crewDmg;
			if (crewDmg > 0)
			{
				TakeDamage(crewDmg);
				TriggerHitAnim();
			}

			if (IsDead)
			{
				PlayerData ownerPlayer = PerFrameCache.FindPlayerData(Ownership.GetOwner());
				if (ownerPlayer != null)
					ownerPlayer.ReportCrewDead(SavegameInstanceId, CrewmemberRecord.Status.Died, tt("Killed by hostile crew"));
			}
		}

		/// <summary>
		/// Clamped into 0..maxHealth, so a negative amount cannot push health below zero.
		/// </summary>
		public void Heal(int amount)
		{
			health = Mathf.Clamp(health + amount, 0, maxHealth);
		}

		/// <summary>
		/// Sets both the maximum and the current health to value, so the crew starts at full
		/// health.
		/// </summary>
		public void SetRandomizedMaxHealth(int value)
		{
			maxHealth = value;
			health = value;
		}

		public bool Hungry { get; private set; } // if true then crew is consuming his hold and taking hunger damage

		// skills
		public int GetSkill(Skill skill)
		{
			// Presence reads as 1 for every crew; None and any value without a case read as 0.
			switch (skill)
			{
				case Skill.Presence: return 1;
				case Skill.Bridge: return skills.bridge;
				case Skill.Sensor: return skills.sensor;
				case Skill.Gunnery: return skills.gunnery;
				case Skill.Shield: return skills.shield;
				case Skill.Repair: return skills.repair;
				case Skill.FightFire: return skills.firefight;
				case Skill.HandWeapon: return skills.handWeapon;
				case Skill.Garden: return skills.gardening;
				case Skill.Science: return skills.science;
				case Skill.Warp: return skills.warp;
			}
			return 0;
		}

		/// <summary>
		/// Static lookup passed through tt(); None and unknown values give "no skill".
		/// </summary>
		public static string GetSkillName(Skill skill)
		{
			switch (skill)
			{
				case Skill.Presence: return tt("presence");
				case Skill.Bridge: return tt("bridge skill");
				case Skill.Sensor: return tt("sensor skill");
				case Skill.Gunnery: return tt("gunnery skill");
				case Skill.Shield: return tt("shield skill");
				case Skill.Repair: return tt("repair skill");
				case Skill.FightFire: return tt("firefight skill");
				case Skill.HandWeapon: return tt("hand weapon skill");
				case Skill.Garden: return tt("gardening skill");
				case Skill.Science: return tt("science skill");
				case Skill.Warp: return tt("warp skill");
			}
			return tt("no skill");
		}

		public bool HasSkill(Skill skill)
		{
			// None is treated as always available, so checks for commands that need no skill pass.
			if (skill == Skill.None)
				return true;
			return GetSkill(skill) > 0;
		}
		public bool CanUseSkill(Skill skill)
		{
			// Same test as HasSkill; unlike GetEffectiveSkill, it ignores Hungry.
			return HasSkill(skill);
		}
		public int GetEffectiveSkill(Skill skill)
		{
			int skillValue = GetSkill(skill);
			// Hungry crew work at level 1 in any skill they have; for example, repair 4 gives 1
			// while hungry. A level of 0 or less stays 0.
			return (skillValue <= 0) ? 0 : (Hungry ? 1 : skillValue);
		}

		// IHasDontLocalizeHint
		public bool DontLocalizeHint { get { return dontLocalizeHint; } }
		public bool dontLocalizeHint = false;

		// IHasSavegamePrefabId
		public bool IsSaveable { get { return isSaveable; } }
		[HideInInspector] public int savegamePrefabId;
		public int SavegamePrefabId { get { return savegamePrefabId; } }
		public int SavegameInstanceId { get; private set; }
		[ContextMenu("Regen SavegamePrefabId")]
		void RegenSavegamePrefabId() { savegamePrefabId = name.GetHashCode() & 0x7fffffff; }

		/// <summary>
		/// Saved under the single tag "cons"; Load also accepts six separate per-resource tags.
		/// </summary>
		[SerializeField] public ResourceValueGroup resourcesConsumedPerDistance;

		public bool IsConsumingPerDistance
		{
			get
			{
				// Sleeping crew consume nothing per distance. Neither does crew in the "Operate"
				// state on a Garden module that is turned on and working.
				return !sleeping && !(IsOperating && TargetModule != null
						&& TargetModule.type == ShipModule.Type.Garden && TargetModule.TurnedOnAndIsWorking);
			}
		}

		public ResourceValueGroup ConsumedPerDistance { get { return resourcesConsumedPerDistance; } }
		/// <summary>
		/// Crew only consume; producing per distance is always off.
		/// </summary>
		public ResourceValueGroup ProducedPerDistance { get { return ResourceValueGroup.Empty; } }
		public bool IsProducingPerDistance { get { return false; } }

		// IHoverMessageHandlers
		public Hoverable Hoverable { get { return this.GetCachedComponent<Hoverable>(); } }

		/// <summary>
		/// Carry state between AddDistanceTravelled calls, one for each resource passed by
		/// reference to ResourceValueGroup. Save does not write them.
		/// </summary>
		float fuelDist = 0.0f;
		float organicsDist = 0.0f;
		float explosivesDist = 0.0f;
		float exoticsDist = 0.0f;
		float syntheticsDist = 0.0f;
		float metalsDist = 0.0f;
		float creditsDist = 0.0f;

		/// <summary>
		/// Returns early when the crew is not consuming or its owner has no PlayerData. Each
		/// resource is processed in turn with the same hungry flag passed by reference, so any of
		/// them can change it. The final value is stored into Hungry once at the end, and a null
		/// dieMsg is passed for all seven.
		/// </summary>
		public void AddDistanceTravelled(float delta)
		{
			if (!IsConsumingPerDistance)
				return;

			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.GetOwner());
			if (playerData == null)
				return;

			string dieMsg = null;
			bool hungry = Hungry;
			ResourceValueGroup.ProcessOneResourceCons(ref hungry, ref fuelDist, delta, resourcesConsumedPerDistance.fuel, playerData.Fuel, dieMsg);
			ResourceValueGroup.ProcessOneResourceCons(ref hungry, ref organicsDist, delta, resourcesConsumedPerDistance.organics, playerData.Organics, dieMsg);
			ResourceValueGroup.ProcessOneResourceCons(ref hungry, ref explosivesDist, delta, resourcesConsumedPerDistance.explosives, playerData.Explosives, dieMsg);
			ResourceValueGroup.ProcessOneResourceCons(ref hungry, ref exoticsDist, delta, resourcesConsumedPerDistance.exotics, playerData.Exotics, dieMsg);
			ResourceValueGroup.ProcessOneResourceCons(ref hungry, ref syntheticsDist, delta, resourcesConsumedPerDistance.synthetics, playerData.Synthetics, dieMsg);
			ResourceValueGroup.ProcessOneResourceCons(ref hungry, ref metalsDist, delta, resourcesConsumedPerDistance.metals, playerData.Metals, dieMsg);
			ResourceValueGroup.ProcessOneCreditCons(ref hungry, ref creditsDist, delta, resourcesConsumedPerDistance.credits, playerData, dieMsg);
			Hungry = hungry;
		}

		/// <summary>
		/// Component getters go through the cached-component helpers. EnterPod and UpdateItemInHand
		/// call ResetCachedChildComponents after instantiating objects under this crew.
		/// </summary>
		public PolyNavAgent NavAgent { get { return this.GetCachedComponent<PolyNavAgent>(); } }
		public HomingMovement HomingMovement { get { return this.GetCachedComponent<HomingMovement>(); } }

		public PlayMakerFSM Fsm { get { return this.GetCachedComponent<PlayMakerFSM>(); } }
		/// <summary>
		/// Looked up among the parents, so it depends on the reparenting done by
		/// BuyableAssignToShip, EnterPod and EnterShipOrFail.
		/// </summary>
		public Ship CurrentlyOnShip { get { return this.GetCachedComponentInParent<Ship>(); } }
		public Ownership Ownership { get { return this.GetCachedComponent<Ownership>(); } }
		public Animator Animator { get { return this.GetCachedComponent<Animator>(); } }
		public RandomizeCrewmember RandomizeCrewmember { get { return this.GetCachedComponent<RandomizeCrewmember>(); } }
		public CircleCollider2D CircleCollider2D { get { return this.GetCachedComponent<CircleCollider2D>(); } }
		public AudioSource AudioSource { get { return this.GetCachedComponent<AudioSource>(); } }

		Rigidbody2D Rigidbody2D { get { return this.GetCachedComponent<Rigidbody2D>(); } }
		/// <summary>
		/// Looked up below the child named "Hand pos".
		/// </summary>
		public HandWeapon HandWeapon { get { return this.GetCachedComponentInChildren<HandWeapon>("Hand pos"); } }

		/// <summary>
		/// The number is what SetAnim writes to the Animator's integer "state"; UpdateDying uses
		/// Die (7).
		/// </summary>
		public enum Anim { None = 0, Stand = 1, Sit = 2, Walk = 3, Fly = 4, Sleep = 5, EnteringShip = 6, Die = 7,
			GunStand = 11, GunStack = 12, GunWalk = 13, Attack = 14, GunStandReload = 15, GunWalkReload = 16,
			StandWork = 21, SitWork = 22,
			Repair = 31,
			FightFire = 41
		}

		/// <summary>
		/// Sets the playback speed along with the state; without an Animator, nothing happens.
		/// </summary>
		public void SetAnim(Anim anim, float speed = 1f)
		{
			Animator a = Animator;
			if (a != null)
			{
				a.speed = speed;
				a.SetInteger("state", (int)anim);
			}
		}

		public void TriggerShootAnim()
		{
			Animator a = Animator;
			if (a != null) a.SetTrigger("shoot");
		}

		public void TriggerHitAnim()
		{
			Animator a = Animator;
			if (a != null) a.SetTrigger("hit");
		}

		public void PlayHealingAnimation(bool on)
		{
			Animator a = Animator;
			if (a != null) a.SetBool("healing", on);
		}

		/// <summary>
		/// Checked in priority order: entering a ship, then flying in a pod, then holding a hand
		/// weapon, then plain walk or stand. With a weapon, walk or stand depends on whether the
		/// NavAgent has a path, and the reload variants apply until weaponReloadTimer reaches zero.
		/// </summary>
		public Anim GetAnimState()
		{
			if (IsEnteringShip)
				return Anim.EnteringShip;
			else if (IsFlying)
				return Anim.Fly;
			else if (itemInHand == ItemInHand.HandWaepon)
				return NavAgent.HasPath ? (weaponReloadTimer.ReachedZero ? Anim.GunWalk : Anim.GunWalkReload)
										: (weaponReloadTimer.ReachedZero ? Anim.GunStand : Anim.GunStandReload);
			else
				return NavAgent.HasPath ? Anim.Walk : Anim.Stand;
		}

		/// <summary>
		/// Read from this crew's own FSM variables. The command methods below write the global "cmd
		/// ..." variables instead.
		/// </summary>
		public Vector2 TargetPos { get { return Fsm.FsmVariables.GetFsmVector2("target pos").Value; } }

		public GameObject TargetGo
		{
			get { return Fsm.FsmVariables.GetFsmGameObject("target GO").Value; }
			set { Fsm.FsmVariables.GetFsmGameObject("target GO").Value = value; }
		}

		/// <summary>
		/// Both lookups share one cache, refreshed only when TargetGo changes.
		/// </summary>
		public ShipModule TargetModule { get { CacheTargetGoComponentsIfNeeded(); return cachedTargetModule; } }
		public Crewmember TargetCrew { get { CacheTargetGoComponentsIfNeeded(); return cachedTargetCrew; } }

		void CacheTargetGoComponentsIfNeeded()
		{
			GameObject go = TargetGo;
			// Components are re-read only when TargetGo differs from the last object seen. A
			// "Module" tag yields a ShipModule and the crew TAG yields a Crewmember; any other
			// object leaves both cached values null.
			if (prevTargetGo != go)
			{
				cachedTargetModule = (go != null && go.CompareTag("Module")) ? go.GetComponent<ShipModule>() : null;
				cachedTargetCrew = (go != null && go.CompareTag(TAG)) ? go.GetComponent<Crewmember>() : null;
				prevTargetGo = go;
			}
		}

		public bool IsOperating
		{
			get
			{
				PlayMakerFSM f = Fsm;
				if (f == null)
					return false;
				string stateName = f.ActiveStateName;
				// Only the FSM state "Operate" counts, not "To op pos" or "Op wait a bit".
				return stateName == "Operate"; // !flying didn't provide desired behaviour when crew was flying down to the module
			}
		}

		// if bubble is important then new one only overrides it if it's more important
		public CrewStatusVisualizers.BubbleState BubbleState
		{
			get
			{
				return bubbleState;
			}
			set
			{
				// The first assignment in a rendered frame always wins. Later ones in the same
				// frame replace it only if they are not in lessImportantBubbleStates. AutoMove
				// followed by FinishedRepairs keeps AutoMove, while FinishedRepairs followed by
				// AutoMove ends with AutoMove.
				if (lastBubbleStateSetFrame != Time.renderedFrameCount)
				{
					bubbleState = value;
					lastBubbleStateSetFrame = Time.renderedFrameCount;
				}
				else if (!System.Array.Exists(lessImportantBubbleStates, i => i == value))
				{
					bubbleState = value;
				}
			}
		}

		CrewStatusVisualizers.BubbleState bubbleState = CrewStatusVisualizers.BubbleState.None;

		/// <summary>
		/// Sleep sets sleeping, and StartWakingUp starts the timer. UpdateWakingUp clears both
		/// flags once the timer reaches WakeUpTime. UpdateDying sets dying once, and Save writes
		/// it.
		/// </summary>
		bool wakingUp = false;
		float wakeUpTimer = 0;
		bool sleeping = false;
		bool dying = false;

		public bool CanLoadSavePosition()
		{
			// Only living crew owned by Me.
			return !IsDead && Ownership.GetOwner() == Ownership.Owner.Me;
		}

		public void Idle(bool updateRoleToo = false)
		{
			// Each command method sets global PlayMaker variables and then sends an event to this
			// crew's FSM. Because those globals are shared by every FSM, they are written directly
			// before SendEvent, with no other crew's command in between.
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("cmd crew update role").Value = updateRoleToo;
			Fsm.SendEvent("cmd idle");
		}

		public void MoveTo(Vector2 targetWorldPos, bool updateRoleToo = false)
		{
			// Shows the AutoMove bubble, subject to the per-frame bubble priority.
			BubbleState = CrewStatusVisualizers.BubbleState.AutoMove;
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmVector2("cmd target pos").Value = targetWorldPos;
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("cmd crew update role").Value = updateRoleToo;
			Fsm.SendEvent("cmd moveto");
		}

		public void Attack(GameObject targetGo, bool updateRoleToo = false)
		{
			// The target goes into the global "cmd target GO" before the "cmd attack" event.
			BubbleState = CrewStatusVisualizers.BubbleState.AutoAttack;
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmGameObject("cmd target GO").Value = targetGo;
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("cmd crew update role").Value = updateRoleToo;
			Fsm.SendEvent("cmd attack");
		}

		public void Operate(IOperatable target, bool instant = false, bool updateRoleToo = false)
		{
			// The non-instant path goes through the FSM with "cmd operate" and leaves role changes
			// to the FSM through the global flag.
			if (!instant)
			{
				BubbleState = CrewStatusVisualizers.BubbleState.AutoOperate;
				HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmGameObject("cmd target GO").Value = target.gameObject; // will fire event even if same pos, but sending event with same value will trigger on value change state changes
				HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("cmd crew update role").Value = updateRoleToo;
				Fsm.SendEvent("cmd operate");
			}
			else
			{
				// forced move to op pos
				foreach (CrewAssignmentSpot spot in target.OperatorSpots)
				{
					if (spot.assignedCrewmember == null)
					{
						spot.assignedCrewmember = this;
						transform.position = spot.transform.position; // this is immediate, so work well when transform is set directly, e.g. from savegame load
						transform.rotation = spot.transform.rotation;
						TargetGo = target.gameObject;
						Fsm.FsmVariables.GetFsmGameObject("spot").Value = spot.gameObject;
						Fsm.SetState("Operate");
						CurrentCmd = Command.Operate;
						if (updateRoleToo)
							role = GetRoleFromIOperatable(target);

						break;
					}
				}
			}
		}

		/// <summary>
		/// A target that is not a ShipModule gives None. So does a module type without a case here,
		/// such as Medbay.
		/// </summary>
		public static Role GetRoleFromIOperatable(IOperatable target)
		{
			ShipModule m = target as ShipModule;
			if (m == null)
				return Role.None;

			switch (m.type)
			{
				case ShipModule.Type.Weapon: return Role.Weapon;
				case ShipModule.Type.ResearchLab: return Role.Research;
				case ShipModule.Type.Sensor: return Role.Sensor;
				case ShipModule.Type.Bridge: return Role.Bridge;
				case ShipModule.Type.ShieldGen: return Role.Shield;
				case ShipModule.Type.Warp: return Role.Warp;
				case ShipModule.Type.Cryosleep: return Role.Cryosleep;
				case ShipModule.Type.Garden: return Role.Garden;
				case ShipModule.Type.Training: return Role.Train;
				case ShipModule.Type.PointDefence: return Role.PointDefence;
			}
			return Role.None;
		}

		/// <summary>
		/// Mirrors Operate, using RepairSpots, the "Repair" FSM state and the RepairOfficer role.
		/// </summary>
		public void Repair(IRepairable target, bool instant = false, bool updateRoleToo = false)
		{
			if (!instant)
			{
				BubbleState = CrewStatusVisualizers.BubbleState.AutoRepair;
				HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmGameObject("cmd target GO").Value = target.gameObject; // will fire event even if same pos, but sending event with same value will trigger on value change state changes
				HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("cmd crew update role").Value = updateRoleToo;
				Fsm.SendEvent("cmd repair");
			}
			else
			{
				// forced move to rep pos
				foreach (CrewAssignmentSpot spot in target.RepairSpots)
				{
					if (spot.assignedCrewmember == null)
					{
						spot.assignedCrewmember = this;
						transform.position = spot.transform.position; // this is immediate, so work well when transform is set directly, e.g. from savegame load
						transform.rotation = spot.transform.rotation;
						TargetGo = target.gameObject;
						Fsm.FsmVariables.GetFsmGameObject("spot").Value = spot.gameObject;
						Fsm.SetState("Repair");
						CurrentCmd = Command.Repair;
						if (updateRoleToo)
							role = Role.RepairOfficer;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the other command methods, updateRoleToo has no default value here.
		/// </summary>
		public void FightFire(Vector2 firePos, bool updateRoleToo)
		{
			BubbleState = CrewStatusVisualizers.BubbleState.AutoFightFire;
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmVector2("cmd target pos").Value = firePos;
			HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("cmd crew update role").Value = updateRoleToo;
			Fsm.SendEvent("cmd fight fire");
		}

		public bool Sleeping { get { return sleeping; } }
		public bool WakingUp { get { return wakingUp; } }
		/// <summary>
		/// Ranges from 0 to 1; three seconds into a ten-second wake-up reads 0.3.
		/// </summary>
		public float WakingUpProgress { get { return Mathf.Clamp01(wakeUpTimer / WakeUpTime); } }
		/// <summary>
		/// A positive overrides.wakeUpTime wins, so overrides has to be assigned.
		/// </summary>
		public float WakeUpTime { get { return overrides.wakeUpTime > 0 ? overrides.wakeUpTime : WorldRules.CrewWakeUpTime; } }
		/// <summary>
		/// Also cancels any wake-up in progress.
		/// </summary>
		public void Sleep() { wakingUp = false; sleeping = true; }
		/// <summary>
		/// Resets the timer but leaves sleeping set; UpdateWakingUp clears it when done.
		/// </summary>
		public void StartWakingUp() { wakingUp = true; wakeUpTimer = 0; }

		// IHasStatusString

		public string GetStatusStringLocalized()
		{
			// Builds the status line from the FSM's active state name.
			string stateName = Fsm.ActiveStateName;

			GameObject go = TargetGo;

			string targetName = string.Empty;
			ShipModule.Type targetModuleType = ShipModule.Type.None;
			// targetName comes from the target's IHasDisplayNameLocalized when present, otherwise
			// from the object name. Module-tagged targets also supply their type, so Medbay and
			// Cryosleep get their own wording.
			if (go != null)
			{
				IHasDisplayNameLocalized hasDispName = go.GetComponent(typeof(IHasDisplayNameLocalized)) as IHasDisplayNameLocalized;
				targetName = (hasDispName is UnityEngine.Object) ? hasDispName.DisplayNameLocalized : go.name;

				// A "Module" tag is taken to mean a ShipModule component is present.
				if (go.CompareTag("Module"))
					targetModuleType = go.GetComponent<ShipModule>().type;
			}

			switch (stateName)
			{
				case "Idle":
				case "Idle move":
					// idleMsg, dreamMsg and operatingMsg are the messages rotated by Start and
					// UpdateMsgs.
					return TT(idleMsg);
				case "Move": return TT("Moving to position");
				case "Approach and reload":
				case "Attack":
					return string.Format(TT("Attacking {0}"), targetName);
				case "To rep pos":
					return string.Format(TT("Going to repair {0}"), targetName);
				case "Rep wait a bit":
					return string.Format(TT("Waiting until can repair {0}"), targetName);
				case "Repair":
					return string.Format(TT("Repairing {0}"), targetName);
				case "To op pos":
					switch (targetModuleType)
					{
						case ShipModule.Type.Medbay: return string.Format(TT("Going to heal in {0}"), targetName);
						case ShipModule.Type.Cryosleep: return string.Format(TT("Going to cryosleep in {0}"), targetName);
						default: return string.Format(TT("Going to operate {0}"), targetName);
					}
				case "Op wait a bit":
					switch (targetModuleType)
					{
						case ShipModule.Type.Medbay: return string.Format(TT("Waiting until can heal in {0}"), targetName);
						case ShipModule.Type.Cryosleep: return string.Format(TT("Waiting until can cryosleep in {0}"), targetName);
						default: return string.Format(TT("Waiting until can operate {0}"), targetName);
					}
				case "Operate":
					switch (targetModuleType)
					{
						case ShipModule.Type.Medbay: return string.Format(TT("Using {0} for healing"), targetName);
						case ShipModule.Type.Cryosleep: return TT(dreamMsg);
						default: return TT(operatingMsg);
					}
				case "To fight fire pos": return TT("Going to fight fire");
				case "Fight fire": return TT("Fighting fire");
			}
			// States without a case show "Defreezing" while waking up, and an empty string
			// otherwise.
			if (WakingUp)
				return TT("Defreezing");
			return string.Empty;
		}

		void OnEnable()
		{
			// Registers with the parent Ship twice, under the IResourcesPerDistance key and the
			// Crewmember key; OnDisable undoes both.
			this.RegisterWithParent<Ship, IResourcesPerDistance>();
			this.RegisterWithParent<Ship, Crewmember>();

			// The status visualizer is created under statusVisualizersGroup only when none exists
			// yet.
			if (statusVisualizersInstance == null && statusVisualizersPrefab != null)
				statusVisualizersInstance = (CrewStatusVisualizers)Instantiate(statusVisualizersPrefab, statusVisualizersGroup);
		}

		void OnDisable()
		{
			this.UnRegisterWithParent<Ship, IResourcesPerDistance>();
			this.UnRegisterWithParent<Ship, Crewmember>();

			// The visualizer is destroyed here.
			if (statusVisualizersInstance != null)
				Destroy(statusVisualizersInstance.gameObject);
		}

		string prefabName;

		public bool IsInstanceOf(UnityEngine.Object prefab)
		{
			// Compares the prefab's name with this object's name after Awake removed "(Clone)", so
			// two prefabs sharing a name both match.
			return (prefab != null) && (prefabName == prefab.name);
		}

		void Awake()
		{
			// Each instance takes the next id from the static counter, and Load may replace it
			// with the saved id. The crew cache is invalidated so PerFrameCache lists pick up the
			// new crew.
			prefabName = this.name.Replace("(Clone)", string.Empty);
			SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
			PerFrameCache.InvalidateCrewCache();
		}

		void Start() // so WorldRules can be loaded and CL_Shop could be there during Awake of ShopForeground
		{
			Randomize();

			// Each message is replaced by a random pool entry, with the current text passed as the
			// fallback.
			dieMessage = Pool<string>.TakeRandomItem(dieMessagePool, dieMessage);
			idleMsg = Pool<string>.TakeRandomItem(idleMsgs, idleMsg);
			dreamMsg = Pool<string>.TakeRandomItem(dreamMsgs, dreamMsg);
			operatingMsg = Pool<string>.TakeRandomItem(operatingMsgs, operatingMsg);
		}

		public void Randomize()
		{
			// The seed passed by reference is what Save later stores.
			SavegameManager.RandomizeGo(this.gameObject, ref seed);
		}

		void Update()
		{
			// Registration is refreshed every frame because reparenting can move the crew to
			// another Ship. lastShip2 and lastShip remember the previous parent for each
			// registration key.
			this.UpdateRegistrationWithParent<Ship, Crewmember>(ref lastShip2);
			this.UpdateRegistrationWithParent<Ship, IResourcesPerDistance>(ref lastShip);

			// UpdateDying and UpdateItemInHand run even while dying; everything after the check
			// stops once dying is set.
			UpdateDying();
			UpdateItemInHand();
			if (!dying)
			{
				POI poi = POI.Current;
				// Own crew standing inside ShopForeground's crewLeaveArea, at a shop that allows
				// leaving crew behind, leave for good. They are reported as Left with "Retired",
				// logged and destroyed, and the rest of this frame's update is skipped.
				if (poi != null && Ownership.GetOwner() == Ownership.Owner.Me && poi.IsShop && poi.Shop.canLeaveCrewBehind && ShopForeground.Instance != null)
				{
					Collider2D[] results = Physics2D.OverlapPointAll(transform.position, SolretorMask.Ship);
					if (System.Array.Exists(results, col => col == ShopForeground.Instance.crewLeaveArea))
					{
						PlayerData ownerPlayer = PerFrameCache.FindPlayerData(Ownership.GetOwner());
						if (ownerPlayer != null)
							ownerPlayer.ReportCrewDead(SavegameInstanceId, CrewmemberRecord.Status.Left, tt("Retired"));

						SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Normal, string.Format(TT("{0} left"), displayName));
						Destroy(gameObject);
						return;
					}
				}

				UpdateSpacePod();
				UpdateNavAgent();
				UpdateMsgs();
				UpdateWakingUp();
				UpdateBubbleState();
				UpdateResourceConsRelated();
			}
		}

		/// <summary>
		/// Agent settings are rewritten only when the effective speed changes. Mass is 6 / speed
		/// and rotation speed is 360 per unit of speed, so speed 2 gives mass 3 and 720.
		/// </summary>
		void UpdateNavAgent()
		{
			var agent = NavAgent;
			if (agent != null)
			{
				if (agent.maxSpeed != EffectiveMoveSpeed)
				{
					agent.maxSpeed = EffectiveMoveSpeed;
					agent.mass = 6 / agent.maxSpeed;
					agent.rotateSpeed = agent.maxSpeed * 360;
				}

				// Uses the fire-fighting stopping distance during FightFire, and the normal one
				// otherwise.
				float targetDist = (CurrentCmd == Command.FightFire) ? WorldRules.FightFireCrewStopDistance : WorldRules.NormalCrewStopDistance;
				if (agent.stoppingDistance != targetDist)
					agent.stoppingDistance = targetDist;
			}
		}

		/// <summary>
		/// Searches PerFrameCache.CachedCrewmembers for living crew of the opposite owner. Each
		/// true flag adds a filter: weapon range, line of sight, or being on the same ship as this
		/// crew.
		/// </summary>
		public Crewmember FindClosestEnemyCrew(bool inWeaponRange, bool inSight, bool sameShip)
		{
			Vector2 pos = transform.position;
			Ownership.Owner ownerPlayer = Ownership.GetOwner();
			Ship meCurrentlyOnShip = CurrentlyOnShip;
			Ownership.Owner enemyOwner = Ownership.GetOpposite(ownerPlayer);

			return SolretorUtil.FindClosest(pos, PerFrameCache.CachedCrewmembers, c => (c != null && !c.IsDead && c.Ownership.GetOwner() == enemyOwner
				&& (!inWeaponRange || (inWeaponRange && InRange(c.gameObject)))
				&& (!inSight || (inSight && InSight(c.gameObject)))
				&& (!sameShip || (sameShip && c.CurrentlyOnShip == meCurrentlyOnShip))));
		}

		/// <summary>
		/// Returns null when the crew is on no ship. Candidates are locked living enemy doors, and
		/// enemy modules that are not Storage, dead or packed, on the crew's current ship.
		/// </summary>
		public GameObject FindClosestOtherTarget(bool inWeaponRange, bool inSight)
		{
			Ship ship = CurrentlyOnShip;
			if (ship == null)
				return null;

			Vector2 pos = transform.position;
			Ownership.Owner ownerPlayer = Ownership.GetOwner();
			Ownership.Owner enemyOwner = Ownership.GetOpposite(ownerPlayer);

			Door closestDoor = SolretorUtil.FindClosest(pos, ship.Doors, d => (d != null && !d.IsDead && d.IsLocked && d.Ownership.GetOwner() == enemyOwner
				&& (!inWeaponRange || (inWeaponRange && InRange(d.gameObject)))
				&& (!inSight || (inSight && InSight(d.gameObject)))));

			ShipModule closestModule = SolretorUtil.FindClosest(pos, ship.Modules, m => (m != null && m.type != ShipModule.Type.Storage && !m.IsDead && !m.IsPacked && m.Ownership.GetOwner() == enemyOwner
				&& (!inWeaponRange || (inWeaponRange && InRange(m.gameObject)))
				&& (!inSight || (inSight && InSight(m.gameObject)))));

			// Compares squared distances of the best door and the best module; on a tie, the
			// module wins.
			if (closestDoor != null && closestModule != null)
			{
				float distDoor = (pos - (Vector2)closestDoor.transform.position).sqrMagnitude;
				float distModule = (pos - (Vector2)closestModule.transform.position).sqrMagnitude;
				return (distDoor < distModule) ? closestDoor.gameObject : closestModule.gameObject;
			}
			else
				return (closestDoor != null) ? closestDoor.gameObject : ((closestModule != null) ? closestModule.gameObject : null);
		}

		/// <summary>
		/// Needs a hand weapon prefab. The ray length is capped at farthestAttackDistance, so a
		/// target beyond reach is not hit and reads as not in sight.
		/// </summary>
		public bool InSight(GameObject toGo)
		{
			if (toGo == null || handWeaponPrefab == null)
				return false;

			Vector2 diff = (Vector2)toGo.transform.position - (Vector2)transform.position;
			Vector2 dir = diff.normalized;
			float dist = Mathf.Min(diff.magnitude, handWeaponPrefab.farthestAttackDistance);

			// The mask holds navigation obstacles plus the target's own layer, chosen by its tag.
			int layerMask = SolretorMask.Navigation;
			if (toGo != null)
			{
				if (toGo.CompareTag("Module"))
					layerMask |= SolretorMask.Module;
				else if (toGo.CompareTag(Crewmember.TAG))
					layerMask |= SolretorMask.Crew;
				else if (toGo.CompareTag("Door"))
					layerMask |= SolretorMask.Door;
			}

			// A shared static buffer; RaycastNonAlloc stores no more hits than the array holds.
			RaycastHit2D[] hits = SolretorShared.RaycastHits16;
			int count = Physics2D.RaycastNonAlloc(transform.position, dir, hits, dist, layerMask);

			// This crew's own collider and other crew are skipped. Reaching the target returns
			// true, and any other collider first blocks the view.
			for (int i = 0; i < count; i++)
			{
				RaycastHit2D hit = hits[i];

				GameObject hitGo = hit.collider.gameObject;
				if (hitGo == gameObject)
					continue;

				if (hit.collider.gameObject == toGo)
					return true;

				if (hit.collider.CompareTag(TAG)) // is another crewmember
					continue;

				return false;
			}
			return false;
		}

		public bool InRange(GameObject targetGo)
		{
			if (targetGo == null || handWeaponPrefab == null)
				return false;

			return (((Vector2)targetGo.transform.position - (Vector2)transform.position).magnitude <= handWeaponPrefab.farthestAttackDistance);
		}

		/// <summary>
		/// Each message is re-rolled from its pool on its own chance-per-minute schedule. The
		/// fallback here is the localized default text, not the current message as in Start.
		/// </summary>
		void UpdateMsgs()
		{
			if (SolretorUtil.DoWithChancePerMinute(newIdleMsgChancePerMinute, ref nextIdleMsgTime))
				idleMsg = Pool<string>.TakeRandomItem(idleMsgs, tt("Idle"));
			if (SolretorUtil.DoWithChancePerMinute(newDreamMsgChancePerMinute, ref nextDreamMsgTime))
				dreamMsg = Pool<string>.TakeRandomItem(dreamMsgs, tt("Dreaming"));
			if (SolretorUtil.DoWithChancePerMinute(newOperatingMsgChancePerMinute, ref nextOperatingMsgTime))
				operatingMsg = Pool<string>.TakeRandomItem(operatingMsgs, tt("Operating module"));
		}

		public void UpdateItemInHand()
		{
			if (handTransform == null)
				return;

			// The hand is hidden while flying in a pod or entering a ship.
			bool visible = !(IsFlying || IsEnteringShip);
			if (handTransform.gameObject.activeSelf != visible)
				handTransform.gameObject.SetActive(visible);

			// itemInHand is the wanted item. toBe is what is actually parented under
			// handTransform: a first child tagged "Hand weapon" means HandWaepon, any other child
			// means FireExtinguisher, and no child means None.
			ItemInHand toBe = ItemInHand.None;
			if (handTransform.childCount > 0)
			{
				if (handTransform.GetChild(0).CompareTag("Hand weapon"))
					toBe = ItemInHand.HandWaepon;
				else
					toBe = ItemInHand.FireExtinguisher;
			}

			// When the two differ, every hand child is destroyed and the prefab for itemInHand is
			// spawned. For None, nothing is spawned, so an empty hand settles.
			if (itemInHand != toBe)
			{
				foreach (Transform child in handTransform)
					Destroy(child.gameObject);

				switch (itemInHand)
				{
					case ItemInHand.HandWaepon:
						HandWeapon wep = handWeaponPrefab;
						if (wep != null)
						{
							Instantiate(wep, handTransform);
							ResetCachedChildComponents(transform);
						}
						break;
					case ItemInHand.FireExtinguisher:
						if (fireExtinguisherPrefab != null)
						{
							Instantiate(fireExtinguisherPrefab, handTransform);
							ResetCachedChildComponents(transform);
						}
						break;
				}
			}
		}

		/// <summary>
		/// True exactly while a space pod instance exists.
		/// </summary>
		public bool IsFlying { get { return spacePodInstance != null; } }
		/// <summary>
		/// Flying while over a Ship-layer collider.
		/// </summary>
		public bool IsUnderShip { get { return IsFlying && Physics2D.OverlapPointNonAlloc(transform.position, SolretorShared.Colliders1, SolretorMask.Ship) > 0; } }

		// SpacePod
		public SpacePod spacePodPrefab;

		/// <summary>
		/// Only crew with a pod prefab take part. The pod steers toward NavAgent.PrimeGoal each
		/// frame.
		/// </summary>
		public void UpdateSpacePod()
		{
			if (spacePodPrefab == null)
				return;

			HomingMovement.targetPos = NavAgent.PrimeGoal;

			bool insideWall = Physics2D.OverlapPointNonAlloc(transform.position, SolretorShared.Colliders1, SolretorMask.Ship) > 0;
			// When not entering: with no pod, standing outside every Ship-layer collider deploys
			// one, and with a pod, welding starts once CanWeldIn holds. When entering, the crew
			// finishes once the timer's Update returns true or the point leaves the ship
			// colliders.
			if (!IsEnteringShip)
			{
				bool podDeployed = spacePodInstance != null;
				if (!podDeployed)
				{
					if (!insideWall)
						EnterPod();
				}
				else
				{
					bool weldThreePoint = CanWeldIn(transform.position);
					if (weldThreePoint)
						StartWeldingIn();
				}
			}
			else
			{
				bool exitEntering = enteringShipTimer.Update() || !insideWall;
				if (exitEntering)
					EnterShipOrFail();
			}
		}

		/// <summary>
		/// The point has to be over a ship collider and clear of navigation obstacles and modules.
		/// The ship collider found in a radius-1 circle around the nav goal must also be the same
		/// one, so the pod only welds into the ship it is heading for. An empty goal circle gives
		/// null and fails the test.
		/// </summary>
		public bool CanWeldIn(Vector2 pos)
		{
			Collider2D firstHitCl = Physics2D.OverlapPoint(pos, SolretorMask.Ship);
			float testRadius = 2;
			Collider2D farHitCl = Physics2D.OverlapCircle(NavAgent.PrimeGoal, testRadius / 2, SolretorMask.Ship);
			bool firstAndFarClAreSame = farHitCl == firstHitCl;
			return (firstHitCl != null) && !IsInsideWall(pos) && !IsTouchingModule(pos) && firstAndFarClAreSame;
		}

		bool IsOnShip(Vector2 pos) { return Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Ship) > 0; }

		/// <summary>
		/// With a PolyNav2D map the test uses a circle of its inflateRadius; without one it tests a
		/// single point.
		/// </summary>
		bool IsInsideWall(Vector2 pos)
		{
			var nav = PolyNav2D.current;
			return (nav != null) ? (Physics2D.OverlapCircleNonAlloc(pos, nav.inflateRadius, SolretorShared.Colliders1, SolretorMask.Navigation) > 0) : (Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Navigation) > 0);
		}

		bool IsTouchingModule(Vector2 pos)
		{
			var nav = PolyNav2D.current;
			return (nav != null) ? (Physics2D.OverlapCircleNonAlloc(pos, nav.inflateRadius, SolretorShared.Colliders1, SolretorMask.Module) > 0) : (Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Module) > 0);
		}

		public bool IsEnteringShip { get; set; }

		/// <summary>
		/// Spawns the pod as a child, switches NavAgent off and HomingMovement on, and moves the
		/// crew under PlayerDatas, or to the scene root when PlayerDatas is absent.
		/// </summary>
		public void EnterPod()
		{
			spacePodInstance = (SpacePod)Instantiate(spacePodPrefab, transform.position, transform.rotation, transform);
			ResetCachedChildComponents(transform);
			if (NavAgent != null)
				NavAgent.enabled = false;
			if (HomingMovement != null)
				HomingMovement.enabled = true;

			transform.SetParent(PlayerDatas.Instance != null ? PlayerDatas.Instance.transform : null);
		}

		/// <summary>
		/// Removes the pod, stops homing and spawns the optional animation beside the crew.
		/// Intruders and security officers get the after-boarding bubble. The rigidbody becomes
		/// kinematic and stops, and the collider stays off until EnterShipOrFail.
		/// </summary>
		void StartWeldingIn()
		{
			if (spacePodInstance != null) // so if this is called directly from savegame load then it's still ok
			{
				Destroy(spacePodInstance.gameObject);
				spacePodInstance = null;
			}
			if (HomingMovement != null)
				HomingMovement.enabled = false;
			if (enteringShipAnimPrefab != null)
				enteringShipAnimInstance = (GameObject)Instantiate(enteringShipAnimPrefab, transform.position, transform.rotation, transform.parent);
			if (role == Role.Intruder || role == Role.SecurityOfficer)
				BubbleState = CrewStatusVisualizers.BubbleState.EnemyAfterBoarding;

			Rigidbody2D rb = Rigidbody2D;
			rb.bodyType = RigidbodyType2D.Kinematic;
			rb.velocity = Vector2.zero;
			CircleCollider2D.enabled = false;

			IsEnteringShip = true;
			enteringShipTimer.Restart(enteringShipTime);
		}

		/// <summary>
		/// Restores navigation and the collider, and triggers "destroy" on the welding animation,
		/// dropping the reference either way.
		/// </summary>
		void EnterShipOrFail()
		{
			if (NavAgent != null)
				NavAgent.enabled = true;
			CircleCollider2D.enabled = true;
			if (enteringShipAnimInstance != null)
			{
				Animator a = enteringShipAnimInstance.GetComponent<Animator>();
				if (a != null) a.SetTrigger("destroy");
				enteringShipAnimInstance = null;
			}

			// Parents the crew to whichever Ship-layer collider lies under it. When none does, it
			// stays under PlayerDatas, and the next UpdateSpacePod deploys a new pod.
			if (Physics2D.OverlapPointNonAlloc(transform.position, SolretorShared.Colliders1, SolretorMask.Ship) > 0)
				transform.SetParent(SolretorShared.Colliders1[0].transform, true);

			IsEnteringShip = false;
		}

		[Tooltip("Optional. Spawned when enteringShipTimer starts. It is either destroyed immediately when crew enters ship or \"destroy\" is triggered if Animator is present on enteringShipAnimPrefab")]
		public GameObject enteringShipAnimPrefab;
		GameObject enteringShipAnimInstance;

		[Tooltip("When the crewmember finds a place it can enter under the ship, it will stop flying and this timer will start. An optional enteringShipAnimPrefab is spawned at that moment too")]
		public float enteringShipTime = 1;
		CountdownTimer enteringShipTimer = new CountdownTimer();

		/// <summary>
		/// The timer advances faster in a good situation. With WakeUpTime 10 and a multiplier of 2,
		/// waking takes about 5 seconds, and the flags clear on the frame after the timer passes
		/// the limit.
		/// </summary>
		void UpdateWakingUp()
		{
			if (wakingUp)
			{
				if (wakeUpTimer >= WakeUpTime)
				{
					wakingUp = false;
					sleeping = false;
				}
				else
				{
					float wakeUpSpeedMul = PerFrameCache.IsGoodSituation ? WorldRules.CrewWakeupSpeedMultiplierIfGood : 1;
					wakeUpTimer += Time.deltaTime * wakeUpSpeedMul;
				}
			}
		}

		/// <summary>
		/// Crew that are awake and not attacking socialise with a per-frame chance of deltaTime ×
		/// CrewSocializingFrequency. A frequency of 0.1 at 60 fps gives about 0.0017 per frame,
		/// roughly once every ten seconds.
		/// </summary>
		void UpdateBubbleState()
		{
			// socialize
			if (!Sleeping && CurrentCmd != Command.Attack && SolretorRandom.value < Time.deltaTime * WorldRules.CrewSocializingFrequency)
			{
				Ownership.Owner ow = Ownership.GetOwner();
				Vector3 p = transform.position;
				// Picks a crew of the same owner within CrewSocializingDistance.
				Crewmember other = PerFrameCache.FindCrewmember(c => c != null && c != this && Vector2.Distance(p, c.transform.position) < WorldRules.CrewSocializingDistance
					&& c.Ownership.GetOwner() == ow);

				if (other != null)
				{
					// SocialLove is chosen when that crew's displayName contains a lowercase "i";
					// otherwise SocialRandom.
					bool isFemale = other.displayName.Contains("i");
					BubbleState = isFemale ? CrewStatusVisualizers.BubbleState.SocialLove : CrewStatusVisualizers.BubbleState.SocialRandom;
				}
			}
		}

		public GameObject fireExtinguisherPrefab;
		/// <summary>
		/// The wanted hand item; UpdateItemInHand makes the hand's children follow it, and
		/// UpdateDying sets it to None.
		/// </summary>
		public ItemInHand itemInHand;
		public enum ItemInHand { None, HandWaepon, FireExtinguisher }

		/// <summary>
		/// Cache state for CacheTargetGoComponentsIfNeeded.
		/// </summary>
		GameObject prevTargetGo;
		ShipModule cachedTargetModule;
		Crewmember cachedTargetCrew;

		[Tooltip("Optional prefab/pool spawned where crew died")]
		public GameObject dieBloodPool;

		/// <summary>
		/// Runs only when the owner has PlayerData.
		/// </summary>
		void UpdateResourceConsRelated()
		{
			PlayerData myPlayPrefs = PerFrameCache.FindPlayerData(Ownership.GetOwner());
			if (myPlayPrefs != null)
			{
				// Consume per distance
				string dieMsg = tt("crew");
				// While Hungry, the crew tries to eat through ConsumeFrom with factor 0.001;
				// success shows the Eating bubble and clears Hungry.
				if (Hungry && resourcesConsumedPerDistance.ConsumeFrom(myPlayPrefs, 0.001f, dieMsg))
				{
					BubbleState = CrewStatusVisualizers.BubbleState.Eating;
					Hungry = false;
				}

				// Hunger damage
				if (SolretorUtil.DoWithChancePerMeterTravelled(0.01f * WorldRules.CrewHungerDamageChancePer100RU, ref nextHungerDamageDist, myPlayPrefs.distanceTravelled))
				{
					if (Hungry && !IsDead)
					{
						TakeHungerDamage(1);
						SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Bad, string.Format(TT("{0} suffered hunger damage"), displayName));
					}
				}
			}
		}

		/// <summary>
		/// Saved and loaded; it holds the schedule for hunger damage rolls.
		/// </summary>
		float nextHungerDamageDist;
		Ship lastShip;
		Ship lastShip2;
		SpacePod spacePodInstance;

		/// <summary>
		/// Runs the delay between the Die animation and destruction; its value is saved.
		/// </summary>
		CountdownTimer dyingTimer = new CountdownTimer();
		public Transform statusVisualizersGroup;
		public CrewStatusVisualizers statusVisualizersPrefab;
		CrewStatusVisualizers statusVisualizersInstance;

		/// <summary>
		/// On later frames the FSM is kept off, and the object is destroyed when the dying timer
		/// runs out.
		/// </summary>
		void UpdateDying()
		{
			if (dying)
			{
				if(Fsm.enabled)
					Fsm.enabled = false;

				if (dyingTimer.Update())
					Destroy(gameObject);
			}
			else if (IsDead)
			{
				dying = true;
				BubbleState = CrewStatusVisualizers.BubbleState.None;
				Fsm.enabled = false;

				if (destroyDelay > 0)
				{
					SetAnim(Anim.Die, 1.0f);
					dyingTimer.Restart(destroyDelay);
				}
				else
				{
					gameObject.SetActive(false);
					Destroy(gameObject);
				}

				Ownership.Owner owner = Ownership.GetOwner();

				if (owner == Ownership.Owner.Me)
					WriteDeathMessageToLog(dieMessage);

				// last crewmember on enemy ship died, so kill enemy ship too
				if (owner == Ownership.Owner.Enemy && !PerFrameCache.CachedCrewmembers.Exists(c => c != null && c != this && c.Ownership.GetOwner() == Ownership.Owner.Enemy && !c.IsDead))
					foreach (Ship s in PerFrameCache.CachedShips)
						if (s != null && s.Ownership.GetOwner() == Ownership.Owner.Enemy)
							s.TakeDamage(s.Health);

				// Releases every operator and repair spot, on cached modules and damage tokens,
				// still assigned to this crew.
				foreach (ShipModule m in PerFrameCache.CachedModules)
				{
					if (m != null)
					{
						foreach (CrewAssignmentSpot spot in m.operatorSpots)
							if (spot.assignedCrewmember == this)
								spot.UnassignCrew();

						foreach (CrewAssignmentSpot spot in m.repairSpots)
							if (spot.assignedCrewmember == this)
								spot.UnassignCrew();
					}
				}

				foreach (DamageToken t in PerFrameCache.CachedDamageTokens)
				{
					if (t != null && t.repairSpot != null && t.repairSpot.assignedCrewmember == this)
						t.repairSpot.UnassignCrew();
				}

				// Spawns an optional random blood pool prefab, then stops navigation and homing
				// and empties the hand.
				GameObject bloodPoolPrefab = GameObjectPool.TakeRandomPrefab(dieBloodPool);
				if (bloodPoolPrefab != null)
					Instantiate(bloodPoolPrefab, transform.position, transform.rotation, transform.parent);
				NavAgent.enabled = false;
				HomingMovement.enabled = false;
				itemInHand = ItemInHand.None;
			}
		}

		/// <summary>
		/// The line is passed through TT before {0} is replaced by displayName.
		/// </summary>
		public void WriteDeathMessageToLog(string logLine)
		{
			SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Bad, string.Format(TT(logLine), displayName));
		}

		/// <summary>
		/// Accumulates fire damage below one point between calls.
		/// </summary>
		float fireDmgBuffer;

		[Tooltip("Defines how much Fire.damagePerSecond received by this crewmember is neglected. 1 means that no fire damage is received"), Range(0.0f, 1.0f)]
		public float fireResistance = 0.5f;
		/// <summary>
		/// Deals one point once the buffer exceeds 1, then adds (1 - fireResistance) × intensity.
		/// With resistance 0.5 and intensity 1, the buffer goes 0.5, 1.0, 1.5, and the fourth call
		/// deals the first damage.
		/// </summary>
		public void ApplyFireDamage(float intensity, Vector2 pos)
		{
			if (fireDmgBuffer > 1.0f)
			{
				TakeDamage(1);
				TriggerHitAnim();
				fireDmgBuffer--;
			}
			fireDmgBuffer += Mathf.Clamp01(1.0f - fireResistance) * intensity;
		}

		public void HandleDamageDealerDone(ShootAtDamageDealer dd)
		{
			// do nothing
		}

		/// <summary>
		/// Samples 10 random points within radius 20 and keeps the one farthest from the nearest
		/// enemy. Off-ship points (-2) and points inside navigation obstacles (-3) never beat the
		/// starting -1, so false means no usable point was found.
		/// </summary>
		public bool FindFarthestPositionFromEnemies(out Vector2 maxDistPos)
		{
			int samples = 10;
			float radius = 20f;
			Vector2 mePos = transform.position;
			Ownership.Owner stayAwayFrom = Ownership.GetOpposite(Ownership.GetOwner());
			float maxDist = -1;
			maxDistPos = Vector2.zero;
			for (int i = 0; i < samples; i++)
			{
				Vector2 pos = mePos + SolretorRandom.insideUnitCircle * radius;
				float closestEnemyDist = FindClosestEnemyDist(pos, stayAwayFrom);
				if (closestEnemyDist > maxDist)
				{
					maxDist = closestEnemyDist;
					maxDistPos = pos;
				}
			}
			return maxDist >= 0;
		}

		/// <summary>
		/// Gives infinity when no living enemy exists, so any usable point then qualifies.
		/// </summary>
		static float FindClosestEnemyDist(Vector2 pos, Ownership.Owner enemy)
		{
			bool onShip = Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Ship) > 0;
			if (!onShip)
				return -2;

			bool inside = Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Navigation) > 0;
			if (inside)
				return -3;

			// This search skips dead or null entries, like FindClosestEnemyCrew.
			Crewmember closestEnemy = SolretorUtil.FindClosest(pos, PerFrameCache.CachedCrewmembers, c => c != null && !c.IsDead && c.Ownership.GetOwner() == enemy);
			if (closestEnemy == null)
				return float.PositiveInfinity;

			Vector2 diff = (Vector2)closestEnemy.transform.position - pos;
			return diff.magnitude;
		}

		// IPrimaryLoadSave

		public bool Save(string filePrefix)
		{
			// Unsaveable crew write nothing and return false.
			if (!IsSaveable)
				return false;

			using (ES2Writer writer = SavegameManager.CreateWriter(filePrefix))
			{
				// Every value is tagged, so Load reads by tag and does not depend on this order.
				writer.Write(SavegameInstanceId, "id");
				writer.Write(seed, "seed");
				writer.Write(maxHealth, "maxHealth");
				writer.Write(health, "health");
				writer.Write(displayName, "displayName");
                writer.Write(description, "description");
				writer.Write(dieMessage, "dieMessage");
				writer.Write(skills.bridge, "skillBridge");
				writer.Write(skills.gunnery, "skillGunnery");
				writer.Write(skills.repair, "skillRepair");
				writer.Write(skills.handWeapon, "skillHandWeapon");
				writer.Write(skills.gardening, "skillGardening");
				writer.Write(skills.firefight, "skillFirefight");
				writer.Write(skills.sensor, "skillSensor");
				writer.Write(skills.shield, "skillShield");
				writer.Write(skills.science, "skillScience");
				writer.Write(skills.warp, "skillWarp");
				writer.Write(unusedSkillPoints, "unusedSkillPoints");
				writer.Write(moveSpeed, "moveSpeed");
				writer.Write(fireResistance, "fireResistance");
				writer.Write(resourcesConsumedPerDistance, "cons");
				writer.Write(costCreditsInShop, "costCreditsInShop");

				// avatar is dereferenced here without a check; Load creates one when missing.
				writer.Write(avatar.color, "color");
				writer.Write(avatar.color2, "color2");

				writer.Write(gameObject.activeSelf, "activeSelf");
				writer.Write(transform, "transform");
				writer.Write(Rigidbody2D, "rigidbody2D");

				writer.Write(role, "role");
				writer.Write(CurrentCmd, "currentCmd");
				writer.Write(idleMsg, "idleMsg");
				writer.Write(dreamMsg, "dreamMsg");
				writer.Write(operatingMsg, "operatingMsg");
				writer.Write(nextIdleMsgTime, "nextIdleMsgTime");
				writer.Write(nextDreamMsgTime, "nextDreamMsgTime");
				writer.Write(nextOperatingMsgTime, "nextOperatingMsgTime");
				writer.Write(nextHungerDamageDist, "nextHungerDamageDist");
				writer.Write(weaponReloadTimer.value, "weaponReloadTimer");
				writer.Write(dying, "dying");
				writer.Write(dyingTimer.value, "dyingTimer");
				writer.Write(IsEnteringShip, "isEnteringShip");
				writer.Write(enteringShipTimer.value, "enteringShipTimer");
				writer.Write(Hungry, "hungry");

				// The FSM, children and secondary components are saved after the fields, into the
				// same writer.
				GoLinker.SaveGoRef(writer, previousTargetGo, "previousTargetGo");
				SavegameManager.SaveFsm(writer, Fsm);
				SavegameManager.SaveChildren(filePrefix, gameObject, writer);
				SavegameManager.Save(filePrefix, writer, this.gameObject);
			}
			return true;
		}

		public void Load(string filePrefix)
		{
			using (ES2Reader reader = SavegameManager.CreateReader(filePrefix))
			{
				// Without "id", the instance keeps the id assigned in Awake.
				if (reader.TagExists("id"))
					SavegameInstanceId = reader.Read<int>("id");

				// LoadRandomizedGo runs right after reading the seed, so the saved values read
				// below overwrite the regenerated ones.
				seed = reader.Read<int>("seed");
				SavegameManager.LoadRandomizedGo(gameObject, seed);

				maxHealth = reader.Read<int>("maxHealth");
				health = reader.Read<int>("health");
				displayName = reader.Read<string>("displayName");
                description = reader.Read<string>("description");
				dieMessage = reader.Read<string>("dieMessage");

				if (skills == null)
					skills = new Skills();
				skills.gunnery = reader.Read<int>("skillGunnery");
				skills.repair = reader.Read<int>("skillRepair");
				skills.handWeapon = reader.Read<int>("skillHandWeapon");
				if (reader.TagExists("skillGardening"))
					skills.gardening = reader.Read<int>("skillGardening");

				// Without "skillSensor", the save holds a single "skillOperate" level, which goes
				// into bridge; the other five skills keep their current values.
				if (reader.TagExists("skillSensor"))
				{
					skills.bridge = reader.Read<int>("skillBridge");
					skills.sensor = reader.Read<int>("skillSensor");
					skills.shield = reader.Read<int>("skillShield");
					skills.firefight = reader.Read<int>("skillFirefight");
					skills.science = reader.Read<int>("skillScience");
					skills.warp = reader.Read<int>("skillWarp");
				}
				else
				{
					skills.bridge = reader.Read<int>("skillOperate");
				}
				if (reader.TagExists("unusedSkillPoints"))
					unusedSkillPoints = reader.Read<int>("unusedSkillPoints");

				moveSpeed = reader.Read<float>("moveSpeed");
				fireResistance = reader.Read<float>("fireResistance");
				// Without "cons", six resources are read from separate tags, and credits keep
				// their current value.
				if (reader.TagExists("cons"))
					resourcesConsumedPerDistance = reader.Read<ResourceValueGroup>("cons");
				else
				{
					resourcesConsumedPerDistance.fuel = reader.Read<float>("cons.fuel");
					resourcesConsumedPerDistance.organics = reader.Read<float>("cons.organics");
					resourcesConsumedPerDistance.explosives = reader.Read<float>("cons.explosives");
					resourcesConsumedPerDistance.exotics = reader.Read<float>("cons.exotics");
					resourcesConsumedPerDistance.synthetics = reader.Read<float>("cons.synthetics");
					resourcesConsumedPerDistance.metals = reader.Read<float>("cons.metals");
				}
				costCreditsInShop = reader.Read<int>("costCreditsInShop");

				if (avatar == null)
					avatar = new MultipartAvatar();
				avatar.color = reader.Read<Color>("color");
				avatar.color2 = reader.Read<Color>("color2");
				if (coloredSpriteRenderer != null)
					coloredSpriteRenderer.color = avatar.color;
				if (coloredSpriteRenderer2 != null)
					coloredSpriteRenderer2.color = avatar.color2;

				// The active state is applied before the transform and rigidbody are restored.
				gameObject.SetActive(reader.Read<bool>("activeSelf"));
				reader.ReadComponent("transform", gameObject);
				if (reader.TagExists("rigidbody2D"))
					reader.ReadComponent("rigidbody2D", gameObject);

				role = reader.Read<Role>("role");
				if (reader.TagExists("currentCmd"))
					CurrentCmd = reader.Read<Command>("currentCmd");

				idleMsg = reader.Read<string>("idleMsg");
				dreamMsg = reader.Read<string>("dreamMsg");
				operatingMsg = reader.Read<string>("operatingMsg");
				nextIdleMsgTime = reader.Read<float>("nextIdleMsgTime");
				nextDreamMsgTime = reader.Read<float>("nextDreamMsgTime");
				nextOperatingMsgTime = reader.Read<float>("nextOperatingMsgTime");
				nextHungerDamageDist = reader.Read<float>("nextHungerDamageDist");
				weaponReloadTimer.value = reader.Read<float>("weaponReloadTimer");
				dying = reader.Read<bool>("dying");
				dyingTimer.value = reader.TagExists("dyingTimer") ? reader.Read<float>("dyingTimer") : 0;

				IsEnteringShip = reader.Read<bool>("isEnteringShip");
				enteringShipTimer.value = reader.Read<float>("enteringShipTimer");
				Hungry = reader.TagExists("hungry") ? reader.Read<bool>("hungry") : false;

				// LoadFsm returns the GoLinker kept for Link. Guard is mapped to Idle both in
				// CurrentCmd and in the saved FSM state name.
				goLinker = SavegameManager.LoadFsm(reader, Fsm);
				if (CurrentCmd == Command.Guard) // == CurrentCmd:Guard removed in 0.5, changed to Idle
					CurrentCmd = Command.Idle;
				if (goLinker.fsmState == "Guard")
					goLinker.fsmState = "Idle";

				// When the tag is missing, a null path is registered so that Link still has an
				// entry for previousTargetGo.
				if (reader.TagExists("previousTargetGo"))
					goLinker.LoadGoRef(reader, "previousTargetGo");
				else
					goLinker.SetPathMap("previousTargetGo", null);

				SavegameManager.LoadSecondaryComponents(reader, gameObject);
				SavegameManager.LoadChildren(filePrefix, gameObject, reader);
			}

			// Invalidated because owner, health and activity may have changed.
			PerFrameCache.InvalidateCrewCache();
		}

		GoLinker goLinker;

		/// <summary>
		/// Has to run after Load, since it uses the goLinker collected there and then releases it.
		/// </summary>
		public void Link()
		{
			if (health <= 0) // crew healths would be read after Awake/OnEnable so Die animation of crew with health 0 will not start but prefab is destroyed immediately
				Destroy(gameObject);

			previousTargetGo = goLinker.LinkGoRef("previousTargetGo");

			SavegameManager.LinkSecondaryComponents(gameObject);
			SavegameManager.LinkFsm(goLinker, Fsm);
			goLinker = null;
		}

		// IHoverMessageHandlers
		public void OnHoverEnter()
		{
			// Plays the default crew hover sound when an audio manager exists.
			if (SolretorAudioManager.Instance != null)
				SolretorAudioManager.Instance.PlayUiHoverSound(SolretorAudioManager.Instance.defaultCrewHover);
		}

		public void OnHoverExit() { }

		public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
		{
			// Plays the default crew select sound when an audio manager exists.
			if (SolretorAudioManager.Instance != null)
				SolretorAudioManager.Instance.PlayUiSound(SolretorAudioManager.Instance.defaultCrewSelect);
		}
	}
}
