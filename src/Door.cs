/*
 * Models a ship door with integer health, broken and intact visuals, and a PlayMaker FSM that
 * holds its locked state. Weapon and fire damage reduce health, and healing restores it, always
 * kept within 0 to maxHealth. Update turns that health into visual group changes and "broken"/"not
 * broken" FSM events, and keeps the door registered with its parent Ship. Saving writes id,
 * transform, health and FSM data; Load restores them and keeps an FSM linker that Link must
 * consume afterwards. DoorStatusVisualizers is spawned under statusVisualizersGroup and shows the
 * locked icon while the door is intact.
 */
using System;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof (PlayMakerFSM))]
	[RequireComponent(typeof (Ownership))]
	public class Door : MonoBehaviourExtended, IFireDamageReceiver, IHasHealth, IPrimaryLoadSave, IHasDisplayNameLocalized, IHasDontLocalizeHint
	{
		public const string TAG = "Door";

		[Tooltip("A point on the left of closed door. Used as navigation target if door is closed")]
		public Transform navigatablePointTop;
		
		[Tooltip("A point on the right of closed door. Used as navigation target if door is closed")]
		public Transform navigatablePointBottom;

		public GameObject notBrokenGroup;
		public GameObject brokenGroup;

		public CrewAssignmentSpot[] repairSpots;

		public Transform statusVisualizersGroup;
		public DoorStatusVisualizers statusVisualizersPrefab;
		private DoorStatusVisualizers statusVisualizersInstance;

		[SerializeField]
		private int health = 10;
		[SerializeField]
		private int maxHealth = 10;

		private Hoverable Hoverable
		{
			get { return this.GetCachedComponent<Hoverable>(); }
		}

		public int Health
		{
			get { return health; }
		}

		public bool IsDead
		{
			get { return health <= 0; }
		}

		public int MaxHealth
		{
			get { return maxHealth; }
		}

		public bool HasFullHealth
		{
			get { return health >= maxHealth; }
		}

		public void TakeDamage(int amount)
		{
			// Overkill stops at 0 and a negative amount cannot raise health past maxHealth; e.g.
			// health 3, amount 5 gives 0.
			health = Mathf.Clamp(health - amount, 0, maxHealth);
		}

		public void TakeDamage(ShootAtDamageDealer.Damage dd, Vector2 hitPos)
		{
			TakeDamage(dd.doorDmg);
		}

		public void TakeDamage(HandWeaponDamageDealer.Damage d, Vector2 hitPos)
		{
			TakeDamage(d.doorDmg);
		}

		public void Heal(int amount)
		{
			health = Mathf.Clamp(health + amount, 0, maxHealth);
		}

		[Tooltip("Defines how much Fire.damagePerSecond received by this door is neglected. 1 means that no fire damage is received")]
		[Range(0, 1f)]
		public float fireResistance = 0.5f;
		private float fireDmgBuffer = 0;

		public bool dontLocalizeHint = false;
		public bool DontLocalizeHint
		{
			get { return dontLocalizeHint; }
		}

		[SerializeField]
		private bool isSaveable = true;
		public bool IsSaveable
		{
			get
			{
				return isSaveable;
			}
		}

		[HideInInspector]
		public int savegamePrefabId = 0;
		public int SavegamePrefabId
		{
			get
			{
				return savegamePrefabId;
			}
		}

		[ContextMenu("Regen SavegamePrefabId")]
		private void RegenSavegamePrefabId()
		{
			// Masking with int.MaxValue clears the sign bit, so the id derived from the object
			// name is never negative.
			savegamePrefabId = name.GetHashCode() & int.MaxValue;
		}


		public int SavegameInstanceId
		{
			get; private set;
		}


		[LocalizedAttribute]
		public string displayName = "Door";

		public bool IsLocked
		{
			get
			{
				// Locked comes only from the FSM's current state name, with no field of its own.
				return Fsm.ActiveStateName == "Locked";
			}
		}


		private Ship lastShip;

		private PlayMakerFSM Fsm
		{
			get
			{
				return this.GetCachedComponent<PlayMakerFSM>();
			}
		}

		public Ownership Ownership
		{
			get
			{
				return this.GetCachedComponent<Ownership>();
			}
		}

		public string DisplayNameLocalized
		{
			get
			{
				return TT(displayName);
			}
		}

		public Transform GetClosestNavigatablePoint(Transform from)
		{
			// With no reference transform the top point is returned without touching the bottom
			// one.
			if (from == null) { return navigatablePointTop; }
			float sqDistTop = ((Vector2)from.position - (Vector2)navigatablePointTop.position).sqrMagnitude;
			float sqDistBottom = ((Vector2)from.position - (Vector2)navigatablePointBottom.position).sqrMagnitude;
			// Only x and y are compared, using squared distances, and a tie picks the top point.
			return sqDistTop <= sqDistBottom ? navigatablePointTop : navigatablePointBottom;
		}

		public void ApplyFireDamage(float intensity, Vector2 pos)
		{
			// Fire damage builds up in a buffer and turns into whole points. The buffer is checked
			// before it grows, and at most one point is taken per call. With resistance 0.5 and
			// intensity 1 it gains 0.5 per call: 0.5, 1.0, 1.5, so the first damage comes on the
			// fourth call because the check is strictly greater than 1.
			if (fireDmgBuffer > 1)
			{
				TakeDamage(1);
				--fireDmgBuffer;
			}
			fireDmgBuffer += Mathf.Clamp01(1 - fireResistance) * intensity;
		}

		private void Awake()
		{
			// Each instance takes the next value of a shared counter; Load may overwrite it with
			// the saved id.
			SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
		}

		private void OnEnable()
		{
			this.RegisterWithParent<Ship, Door>(false);

			// Created at most once per live instance, and only when a prefab is set.
			if (statusVisualizersInstance == null && statusVisualizersPrefab != null)
			{
				statusVisualizersInstance = GameObject.Instantiate(statusVisualizersPrefab, statusVisualizersGroup);
			}
		}

		private void OnDisable()
		{
			this.UnRegisterWithParent<Ship, Door>(false);

			if (statusVisualizersInstance != null)
			{
				// Unity's == null reports a destroyed object as null, so a later OnEnable after
				// destruction completes spawns a fresh instance.
				Destroy(statusVisualizersInstance.gameObject);
			}
		}

		private void Update()
		{
			// Re-registers when the door ends up under a different Ship.
			this.UpdateRegistrationWithParent<Ship, Door>(ref lastShip);

			bool destroyed = health <= 0;
			// The FSM event fires only when brokenGroup's active state disagrees with health, so
			// it is sent once per transition rather than every frame, and also on the first frame
			// if the scene state starts mismatched.
			if (brokenGroup.activeSelf != destroyed)
			{
				Fsm.SendEvent(destroyed ? "broken" : "not broken");
				brokenGroup.SetActive(destroyed);
			}
			if (notBrokenGroup.activeSelf != !destroyed)
			{
				notBrokenGroup.SetActive(!destroyed);
			}			

			var hoverable = Hoverable;
			if (hoverable != null && Fsm != null)
			{
				hoverable.hoverText = IsLocked ? TT("Door [locked]") : TT(TAG);
			}
		}

		public bool Save(string filePrefix)
		{
			// Unsaveable doors write nothing and report false.
			if (!IsSaveable) { return false; }
			
			using (ES2Writer writer = SavegameManager.CreateWriter(filePrefix))
			{
				// Load reads these same tags back: "id", "transform", "health", then the FSM data.
				writer.Write(SavegameInstanceId, "id");
				writer.Write(transform, "transform");

				writer.Write(health, "health");				

				SavegameManager.SaveFsm(writer, Fsm);
				SavegameManager.Save(filePrefix, writer, gameObject);
			}

			return true;
		}

		private GoLinker goLinker;
		public void Load(string filePrefix)
		{
			using (ES2Reader reader = SavegameManager.CreateReader(filePrefix))
			{
				// Old saves without an id keep the id assigned in Awake.
				if (reader.TagExists("id"))
				{
					SavegameInstanceId = reader.Read<int>("id");
				}
				reader.ReadComponent("transform", gameObject);

				health = reader.Read<int>("health");

				// The linker is kept until Link is called, so Link must follow Load; without a
				// Load it receives null.
				this.goLinker = SavegameManager.LoadFsm(reader, Fsm);
			}
		}

		public void Link()
		{
			SavegameManager.LinkFsm(goLinker, Fsm);
			// Cleared so a second Link call does not re-apply stale links.
			goLinker = null;
		}
	}

	/// <summary>
	/// Child overlay for a Door found in its parents. It hides mainGroup when there is no door or
	/// the door is dead, and otherwise resets its world rotation so the icons stay upright while
	/// the door rotates.
	/// </summary>
	public class DoorStatusVisualizers : MonoBehaviourExtended
	{
		public GameObject mainGroup;

		public GameObject locked;

		private Door Door
		{
			get { return this.GetCachedComponentInParent<Door>(); }
		}

		private void Start()
		{
			// Running LateUpdate here avoids one frame with stale visibility after spawning.
			LateUpdate(); // Show statuses immediately
		}

		private void LateUpdate()
		{
			var door = Door;

			bool isReal = door != null && !door.IsDead;
			if (mainGroup.activeSelf != isReal)
			{
				mainGroup.SetActive(isReal);
			}
			if (!isReal) { return; } // if this object is not real then don't do anything else

			transform.rotation = Quaternion.identity; // Bring rotation back

			// Visualize
			ModuleStatusVisualizers.VisualizeByActivating(locked, door.IsLocked);
		}
	}
}
