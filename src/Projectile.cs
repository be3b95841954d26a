/*
 * Moves a fired shot and decides each frame whether it hits, misses, deflects or is stopped by a
 * shield. It removes the shot on a hit, on shield contact, when its flight time runs out or at
 * zero health. SetInitialCondition arms the shot. It either gives the homing component a predicted
 * aim point or gives the rigidbody a straight velocity, then records the start position and resets
 * the timer. Update polls DoEffect until that reports the effect resolved, and a deflection
 * re-arms the shot through SetInitialCondition. Save, Load and Link must run in that order, and
 * enabled instances are listed in AllInScene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
	// This script is for moving objects and dealing damage.
	// Includes homing missile functionality and point defence support.
	public class Projectile : ShootAtDamageDealer, IPointDefTarget, IPrimaryLoadSave, IHasDisplayNameLocalized, IHasSavegamePrefabId
	{
		public const string TAG = "Projectile";

		/// <summary>
		/// Filled in OnEnable and emptied in OnDisable, so it holds only enabled projectiles.
		/// </summary>
		public static readonly List<Projectile> AllInScene = new List<Projectile>();
		
		public float speed = 0.5f;
		/// <summary>
		/// Half-width in degrees of the random spread added to a deflection heading, so 5 gives a
		/// heading within ±5°.
		/// </summary>
		public float deflectAngleRandom = 5f;
		/// <summary>
		/// With deflectDistanceMax, bounds the random distance passed to SetInitialCondition as the
		/// new target distance after a deflection.
		/// </summary>
		public float deflectDistanceMin = 3f;
		public float deflectDistanceMax = 8f;
		/// <summary>
		/// Seconds of flight, counted by timer in Update, after which the projectile
		/// self-destructs.
		/// </summary>
		public float selfDestructTime = 15f;

		[Localized]
		public string displayName;

		// How point defence system knows if this projectile can be shot down by it
		[Tooltip("If set then point defence can shoot this projectile down. Note that for this to work point defence MUST have Ownership component")]
		[SerializeField]
		bool pointDefCanSeeThis = false;

		// This projectile is shot down by highest priority targets first
		[Tooltip("Lower number means higher priority")]
		[SerializeField]
		int pointDefPriority = 0;

		[Tooltip("If set and ownership is Enemy then \"incoming capital missle\" warning is shown. Note that for this to work point defence MUST have Ownership component")]
		public bool causesCapitalMissileWarning = false;

		public GameObject deflectPool;
		public GameObject selfDestructPool;

		/// <summary>
		/// Where the current flight leg began. DoEffect measures travel from here, and every
		/// arming, including a deflection, resets it.
		/// </summary>
		Vector2 sourcePosition;

		/// <summary>
		/// Seconds since the last arming. It is saved and restored, so a loaded projectile keeps
		/// its remaining lifetime.
		/// </summary>
		float timer;

		public bool PointDefCanSeeThis
		{
			get { return pointDefCanSeeThis; }
			set { pointDefCanSeeThis = value; }
		}

		// Point defence choses target from a list, this method is called to determine the target
		public float GetPointDefPriority(Vector2 pdPosition)
		{
			// Determined by priority and distance from PD
			return -pointDefPriority * 1000 - ((Vector2)transform.position - pdPosition).magnitude;
		}

		[SerializeField]
		bool isSaveable = true;
		public bool IsSaveable { get { return isSaveable; } }

		[HideInInspector]
		public int savegamePrefabId;
		public int SavegamePrefabId { get { return savegamePrefabId; } }
		public int SavegameInstanceId { get; private set; }

		/// <summary>
		/// Masking the name hash with int.MaxValue clears the sign bit, so the id is never
		/// negative; objects with equal names get equal ids.
		/// </summary>
		[ContextMenu("Regen SavegamePrefabId")]
		void RegenSavegamePrefabId()
		{
			savegamePrefabId = name.GetHashCode() & int.MaxValue;
		}

		Rigidbody2D Rigidbody2D { get { return this.GetCachedComponent<Rigidbody2D>(); } }

		HomingMovement HomingMovement { get { return this.GetCachedComponent<HomingMovement>(); } }

		public string DisplayNameLocalized
		{
			get { return TT(displayName); }
		}

		public Ownership.Owner Owner
		{
			get
			{
				// A projectile without an Ownership component reports Owner.None.
				return Ownership ? Ownership.GetOwner() : Ownership.Owner.None;
			}
		}

		public void ApplyWeaponOverrides(WeaponModule w)
		{
			if (w == null)
				return;
			
			// Overrides can only switch point defence visibility on, never off. Health is
			// overridden only by a positive value, which sets both current and maximum.
			if (w.overridePointDefCanSeeThis)
			{
				PointDefCanSeeThis = true;
			}

			if (w.overrideProjectileHealth > 0)
			{
				maxHealth = health = w.overrideProjectileHealth;
			}
		}

		public override void SetInitialCondition(WeaponModule sourceWeapon, GameObject targetObj, float exactTargetDistance, Shield shieldToIgnore)
		{
			base.SetInitialCondition(sourceWeapon, targetObj, exactTargetDistance, shieldToIgnore);
			
			var homingMovement = HomingMovement;
			if (homingMovement)
			{
				// Homing projectiles steer themselves, so they get the target and a predicted
				// impact point instead of a velocity. Example: at 90° with distance 10, the point
				// is the position plus (0, 10).
				homingMovement.target = targetObj;
				
				// This may not be correct if target moves or changes speed during flight,
				// but rather that than nothing at all
				// Determine where missile will hit in its predicted flight time
				float angleRadians = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
				// Along the right axis, as projectiles fly: for a rotation of 0 the predicted point
				// lies straight right, exactDistance away from the current position.
				homingMovement.targetPos = (Vector2)transform.position + new Vector2(Mathf.Cos(angleRadians) * exactTargetDistance, Mathf.Sin(angleRadians) * exactTargetDistance);
			}
			else
			{
				// Non-homing shots fly straight along their right axis at a velocity set only
				// here.
				Rigidbody2D.velocity = speed * transform.right;
			}
			
			// Both the minimum-travel check in DoEffect and the self-destruct timer count from
			// this point.
			sourcePosition = transform.position;
			timer = 0;
		}

		void Update()
		{
			// Hit testing stops once an effect resolves. A deflection reports false, so testing
			// continues on the new leg.
			if (!effectDone)
			{
				Shield shield = damage.ignoresShield ? null : CheckIfInsideShield();
				effectDone = DoEffect(transform.position, shield);
			}

			// Checked before the timer advances, so a restored timer is tested on the first frame
			// after loading.
			if (timer >= selfDestructTime || health <= 0)
			{
				DoSelfDestruct();
				Destroy(gameObject);
			}

			timer += Time.deltaTime;
		}

		/// <summary>
		/// Returns true if projectile should be destroyed
		/// </summary>
		bool DoEffect(Vector2 hitPos, Shield shield)
		{
			// A shield contact is handled before the minimum-travel check, so a shield stops the
			// shot at any point in its flight.
			if (shield != null)
			{
				DoShieldHit(shield);
				Destroy(gameObject);
				return true;
			}

			// Example: fired from (0,0) with targetDistance 10, a position at (6,8) is exactly 10
			// away and still returns false; hits are tested only beyond 10.
			float travelDistSqr = Vector2.Distance(sourcePosition, hitPos);
			if (travelDistSqr <= targetDistance) // Must travel at least full target distance to hit something
				return false;

			// A shared buffer of 128 colliders, so overlaps past that count are not reported.
			var hitBuf = SolretorShared.Colliders128;

			int hitCount;
			// A non-positive damage radius tests only the exact point, otherwise everything within
			// the radius counts.
			if (damage.damageAreaRadius <= 0)
			{
				hitCount = Physics2D.OverlapPointNonAlloc(hitPos, hitBuf, HitLayerMask);
			}
			else
			{
				hitCount = Physics2D.OverlapCircleNonAlloc(hitPos, damage.damageAreaRadius, hitBuf, HitLayerMask);
			}

			if (hitCount <= 0)
			{
				DoMiss();
				return true;
			}

			Ship deflectingShip;
			// The returned ship sets the bounce direction in DoDeflect, which also handles null.
			float deflectChance = CalculateDeflectChance(hitBuf, hitCount, out deflectingShip);

			bool deflect = SolretorRandom.value < deflectChance;
			if (!deflect)
			{
				DoHit(hitBuf, hitCount, hitPos);
				// Destroy projectile on hit
				Destroy(gameObject);
				return true;
			}

			// Returning false keeps effectDone clear, so the re-armed shot can still hit after its
			// new leg.
			DoDeflect(deflectingShip);
			return false;
		}

		Shield CheckIfInsideShield()
		{
			// Colliders of shieldToIgnore are skipped, and the first other shield collider found
			// decides the result, resolved upward to its Shield. Only 16 results are read.
			var go = shieldToIgnore ? shieldToIgnore.gameObject : null;
			var hitBuf = SolretorShared.Colliders16;
			int hitCount = Physics2D.OverlapPointNonAlloc(transform.position, hitBuf, SolretorMask.Shield);
			
			for (int i = 0; i < hitCount; ++i)
			{
				if (hitBuf[i].gameObject != go)
					return hitBuf[i].transform.FindUpwards<Shield>();
			}

			return null;
		}
		
		void DoDeflect(Ship deflectingShip)
		{
			// Turn around
			// Assumes projectile is moving forward
			float deflectAngle;

			// With a ship, the new heading points from its centre through the projectile, so an
			// offset of (3,3) gives 45°. Without one, the current heading is kept.
			if (deflectingShip != null)
			{
				Vector2 dist = transform.position - deflectingShip.transform.position;
				deflectAngle = Mathf.Atan2(dist.y, dist.x) * Mathf.Rad2Deg;
			}
			else
			{
				deflectAngle = transform.rotation.eulerAngles.z;
			}

			transform.rotation = Quaternion.Euler(0f, 0f, deflectAngle + SolretorRandom.Range(-deflectAngleRandom, deflectAngleRandom));

			float deflectDistance = SolretorRandom.Range(deflectDistanceMin, deflectDistanceMax);
			// Null weapon, target and shield, plus the random distance, re-arm a fresh leg from
			// the current position.
			SetInitialCondition(null, null, deflectDistance, null);
			
			var effectPrefab = GameObjectPool.TakeRandomPrefab<GameObject>(deflectPool);
			
			if (effectPrefab != null)
			{
				var rotation = Quaternion.Euler(0f, 0f, SolretorRandom.Range(0f, 360f));
				Instantiate(effectPrefab, transform.position, rotation, target);
			}

			var vs = VisualSettings.Instance;
			// Falls back to red when no VisualSettings instance exists.
			RisingText.FireAndForget(transform.position, TT("DEFLECT"), vs != null ? vs.weaponDeflectTextColor : Color.red);
		}

		void DoSelfDestruct()
		{
			var effectPrefab = GameObjectPool.TakeRandomPrefab<GameObject>(selfDestructPool);

			if (effectPrefab != null)
			{
				var rotation = Quaternion.Euler(0f, 0f, SolretorRandom.Range(0f, 360f));
				Instantiate(effectPrefab, transform.position, rotation, target);
			}
		}
			
		#region Savegame

		public bool Save(string filePrefix)
		{
			// Nothing is written for unsaveable projectiles, and false tells the caller so.
			if (!IsSaveable)
			{
				return false;
			}

			// Keys and their order must match Load, which reads the same names in the same
			// sequence.
			using (var writer = SavegameManager.CreateWriter(filePrefix))
			{
				writer.Write(SavegameInstanceId, "id");
				writer.Write(transform, "transform");
				writer.Write(Rigidbody2D, "rigidbody2D");
				writer.Write(health, "health");
				writer.Write(maxHealth, "maxHealth");
				damage.Save(writer, "damage");
				// Object references go through GoLinker and are turned back into objects in Link
				// after loading.
				GoLinker.SaveGoRef(writer, target, "target");
				GoLinker.SaveGoRef(writer, sourceWeapon, "sourceWeapon");
				writer.Write(targetDistance, "targetDistance");
				writer.Write(effectDone, "effectDone");
				GoLinker.SaveGoRef(writer, shieldToIgnore, "shieldToIgnore");

				writer.Write(pointDefCanSeeThis, "pointDefCanSeeThis");

				writer.Write(sourcePosition, "sourcePosition");
				writer.Write(timer, "timer");

				// Only the existence of an AudioSource is stored, and Load destroys the component
				// when the saved projectile had none.
				writer.Write(AudioSource != null, "AudioSource.exists");

				SavegameManager.Save(filePrefix, writer, gameObject);
			}

			return true;
		}

		/// <summary>
		/// Holds the references read by Load until Link resolves them; it is null outside that
		/// window.
		/// </summary>
		GoLinker goLinker;
		
		public void Load(string filePrefix)
		{
			using (var reader = SavegameManager.CreateReader(filePrefix))
			{
				goLinker = new GoLinker();
				SavegameInstanceId = reader.Read<int>("id");
				reader.ReadComponent("transform", gameObject);
				reader.ReadComponent("rigidbody2D", gameObject);
				health = reader.Read<int>("health");
				maxHealth = reader.Read<int>("maxHealth");
				damage.Load(reader, "damage");
				goLinker.LoadGoRef(reader, "target");
				goLinker.LoadGoRef(reader, "sourceWeapon");
				targetDistance = reader.Read<float>("targetDistance");
				effectDone = reader.Read<bool>("effectDone");
				goLinker.LoadGoRef(reader, "shieldToIgnore");

				PointDefCanSeeThis = reader.Read<bool>("pointDefCanSeeThis");

				sourcePosition = reader.Read<Vector2>("sourcePosition");
				timer = reader.Read<float>("timer");

				bool audioSourceExists = reader.Read<bool>("AudioSource.exists");
				if (!audioSourceExists)
					Destroy(AudioSource);
				
				SavegameManager.LoadSecondaryComponents(reader, gameObject);
			}
			
			// As in Awake, PerFrameCache is told its projectile data is out of date.
			PerFrameCache.InvalidateProjectileCache();
		}

		/// <summary>
		/// Must follow Load: it dereferences goLinker and then drops it, so a second call without a
		/// new Load fails.
		/// </summary>
		public void Link()
		{
			shieldToIgnore = goLinker.LinkGoRef<Shield>("shieldToIgnore");
			target = goLinker.LinkGoRef<Transform>("target");
			sourceWeapon = goLinker.LinkGoRef<WeaponModule>("sourceWeapon");
			SavegameManager.LinkSecondaryComponents(gameObject);
			goLinker = null;
		}
		
		#endregion

		void Awake()
		{
			PerFrameCache.InvalidateProjectileCache();
		}

		void OnEnable()
		{
			AllInScene.Add(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			AllInScene.Remove(this);
		}

		Transform IPointDefTarget.transform { get { return transform; } }
	}
}
