/*
 * Runs a ship weapon: it keeps or chooses a target, counts its reload timer down while the module
 * works, and on ShootAt pays per-shot resources and spawns projectile or beam prefabs from its
 * barrel tips, either all at once or one per shotInterval from Update. Each spawned damage dealer
 * gets its owner, any damage overrides, the target and the source ship's shield, and stays counted
 * until HandleDamageDealerDone is called, which drives ShotInProgress and the audio thinning.
 * CalculateAimAngle turns gunnery skill, ship accuracy and target evasion into a spread cone. Save
 * and Load persist firing state, and Link must follow Load to restore the tracked object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR {
public class WeaponModule : MonoBehaviourExtended, IHasModule, ILoadSave {
	/// <summary>
	/// OnAllButOneProjectilesAndBeams keeps sound only on a dealer spawned while no other is
	/// active.
	/// </summary>
	public enum DisableAudio { None = 0, OnAllProjectilesOrBeams = 1, OnAllButOneProjectilesAndBeams = 2 }

	[Tooltip("If set then damage for all damage dealers is overriden with values from here")] public bool overrideDamage;
	public ShootAtDamageDealer.Damage damage;
	[Tooltip("If set then projectiles pointDefCanSeeThis is set to true (overriding it to false is not possible)")] public bool overridePointDefCanSeeThis;
	[Tooltip("If >0 then each projectiles or beam gets it health and maxHealth from here")] public int overrideProjectileHealth;
	[Tooltip("Seconds between weapon load completed and projectile spawn. \"shoot\" anim trigger and preShootAudio playback happens right after weapon load completion. Pre shoot is MIN(preShootDelay,preShootAudio.lengthSeconds) long")] public float preShootDelay;
	[Tooltip("Audio clip played when weapon completed loading. If preShootDelay is 0 then effectively this clip is played when projectile/beam is spawned. Pre shoot is MIN(preShootDelay,preShootAudio.lengthSeconds) long")] public AudioClip preShootAudio;
	public ShootAtDamageDealer projectileOrBeamPrefab;
	public DisableAudio disableAudio;
	/// <summary>
	/// Without a shot interval, ShootAt spawns Min(magazineSize, BarrelTipCount) dealers, so 5 with
	/// 3 barrel tips gives 3.
	/// </summary>
	[Tooltip("Number of projectiles created. Keep it equal or below barrel count if shotInterval is 0 (or it will be capped to barrel count)")] public int magazineSize;
	[Tooltip("If set then magazineSize projectiles come from random barrels in shotInterval second intervals")] public float shotInterval;
	[SerializeField, Range(0,1)] float critChance;
	[Tooltip("Prefab spawned at each barrel tip position together with projectile/beam")] public GameObject barrelTipExhaustPrefab;
	public GameObject[] barrelTips;
	public bool tracksTarget;
	public ResourceValueGroup resourcesPerShot;
	public float reloadInterval;
	public bool reloadIntervalTakesNoBonuses;
	public CountdownTimer reloadTimer = new CountdownTimer();
	
	/// <summary>
	/// Timed-volley state: shots still to spawn, seconds until the next, and how many spawned
	/// dealers have not yet reported done.
	/// </summary>
	int shotsToMake;
	float shotTimer;
	int activeDamageDealerCount;
	[Tooltip("Accuracy level of this weapon. Use 5 for the least accurate and 25 for the most accurate. Crew Gunnery skill is added to this before converting it to an angle"), Range(0, 30)] public int accuracy;

	public float CritChance { get { return        0;              } }
	public GameObject TrackedTargetObj { get; protected set; }
	public Vector3 TargetPos { get; protected set; }
	/// <summary>
	/// A target position exactly at the origin counts as no target, which is why clearing sets it
	/// to zero.
	/// </summary>
	public bool HasTarget { get {                   return TrackedTargetObj != null || TargetPos.sqrMagnitude != 0;                     } }
	/// <summary>
	/// False when no PlayerData is found for the module's owner.
	/// </summary>
	public bool HoldingFire { get {                   PlayerData pd = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner()); return pd != null && pd.holdFire;                     } }
	public float SecondsSinceLastTargetSwitch { get; private set;}
	public void SetTarget(Vector3 targetPosition, GameObject trackedTargetObject = null) {
		TargetPos = targetPosition; TrackedTargetObj = trackedTargetObject;
		// Any new target restarts the clock used by SecondsSinceLastTargetSwitch.
		SecondsSinceLastTargetSwitch = 0;
	}
	/// <summary>
	/// Only beams report a shot in progress; projectiles never do.
	/// </summary>
	public bool ShotInProgress { get { return projectileOrBeamPrefab is Beam && activeDamageDealerCount > 0; } }
	/// <summary>
	/// At least 1, so the random barrel pick and the volley cap still work on a weapon with no
	/// barrel tips.
	/// </summary>
	int BarrelTipCount { get { return Mathf.Max(barrelTips.Length, 1); } }
	ShootAtDamageDealer CreateDamageDealer(int barrelTipIndex) {
		// With no barrel tips the weapon's own transform is used; otherwise the index must be
		// within the array.
		Transform barrelTipTransform = barrelTips == null || barrelTips.Length <= 0 ? transform : barrelTips[barrelTipIndex].transform;
		GameObject newGo;
		PlayerDatas pds = PlayerDatas.Instance;
		// Spawned under the PlayerDatas object when one exists, otherwise at the scene root.
		newGo = (GameObject)Instantiate(projectileOrBeamPrefab.gameObject, barrelTipTransform.position, barrelTipTransform.rotation, pds != null ? pds.transform : null);
		if (barrelTipExhaustPrefab != null) Instantiate(barrelTipExhaustPrefab, barrelTipTransform.position, barrelTipTransform.rotation);
		ShootAtDamageDealer damageDealer = newGo.GetComponent<ShootAtDamageDealer>();
		// This runs before the counter below is incremented, so under the all-but-one mode the
		// first dealer spawned while none are active keeps its sound.
		if (disableAudio == DisableAudio.OnAllProjectilesOrBeams || (disableAudio == DisableAudio.OnAllButOneProjectilesAndBeams && activeDamageDealerCount != 0)) { AudioSource audio = damageDealer.AudioSource; if (audio != null) Destroy(audio); }
		if (damageDealer != null) {
			Ownership ownership = damageDealer.Ownership;
			if (ownership != null) ownership.SetOwner(Module.Ownership.GetOwner());
			Ship sourceShip = this.GetCachedComponentInParent<Ship>();
			Shield sourceShield = sourceShip != null ? sourceShip.shield : null;
			if (overrideDamage) damageDealer.damage.CopyValuesFrom(damage);
			Projectile projectile = damageDealer as Projectile; if (projectile != null) projectile.ApplyWeaponOverrides(this);
			// Distance is 0 when there is no target position; Vector2.Distance ignores the z
			// coordinates.
			float targetDist = TargetPos.sqrMagnitude == 0 ? 0 : Vector2.Distance(TargetPos, damageDealer.transform.position);
			damageDealer.SetInitialCondition(this, TrackedTargetObj, targetDist, sourceShield);
		}
		// HandleDamageDealerDone undoes this increment when the dealer finishes.
		activeDamageDealerCount++;
		return damageDealer;
	}
	public void HandleDamageDealerDone(ShootAtDamageDealer dd) {
		activeDamageDealerCount--;
	}
	// Creates a projectile or a beam.
	public bool ShootAt() {
		var ship = this.GetCachedComponentInParent<Ship>();
		var pd = PerFrameCache.FindPlayerData(ship.Ownership.GetOwner());
		// Resources are paid once per ShootAt with a multiplier of 1; if that fails nothing spawns
		// and false is returned.
		if (!resourcesPerShot.ConsumeFrom(ship, 1, tt("weapon"), pd)) { return false; }
		// With an interval the whole magazine is queued for Update to spawn; with none it spawns
		// at once.
		if (shotInterval > 0) {
			shotsToMake = magazineSize;
			shotTimer = 0;
		} else {
			// i counts down from n while c keeps n, so c - i walks barrel indexes 0 to n - 1 in
			// order.
			for (int i = Mathf.Min(magazineSize, BarrelTipCount), c = i; i > 0; i--) {
				int currIndex = c - i;
				CreateDamageDealer(currIndex);
			}
		}
		return true;
	}
	public void CancelShooting() {
		shotsToMake = 0;
		TargetPos = Vector2.zero;
		TrackedTargetObj = null;
		// Only beams from this weapon are destroyed; projectiles already spawned are left alone.
		List<Beam> beams = Beam.AllInScene.FindAll(b => b != null && b.sourceWeapon == this); foreach (Beam b in beams) Destroy(b.gameObject);
	}
	public bool CanMakeAShot { get { return Module.IsWorking; } }
	/// <summary>
	/// Accuracy 0 returns 0 and skips the clamp. With only a position, the ship or module collider
	/// under that point with the lowest evasion sets the target evasion.
	/// </summary>
	public float CalculateAimAngle(GameObject trackedTargetObj, Vector2 targetPos) {
		if (accuracy == 0) return 0;
		IHasEvasion targetEvasion = null;
		if (trackedTargetObj != null) {
			targetEvasion = trackedTargetObj.GetComponent(typeof(IHasEvasion)) as IHasEvasion;
		} else if (targetPos.sqrMagnitude > 0) {
			float lowestEvasion = float.MaxValue;
			Collider2D[] colliders = SolretorShared.Colliders16;
			int collCount = Physics2D.OverlapPointNonAlloc(targetPos, colliders, SolretorMask.Ship | SolretorMask.Module);
			for (int i = 0; i < collCount; ++i) {
				IHasEvasion evasionChanger = colliders[i].GetComponent(typeof(IHasEvasion)) as IHasEvasion;
				if (evasionChanger != null) {
					float evasion = evasionChanger.Evasion;
					if (evasion < lowestEvasion) {
						lowestEvasion = evasion;
						targetEvasion = evasionChanger;
					}
				}
			}
		}
		var mod2 = Module;
		var sh = mod2.Ship;
		var sefx = WorldRules.GunnerySkillEffects;
		// A missing ship or target evasion counts as 1; e.g. a skill angle of 20 with accuracy 1
		// and evasion 2 gives 10, and the result is always kept between 4 and 90.
		var m = (sh != null ? sh.Accuracy : 1) * (targetEvasion != null ? targetEvasion.Evasion : 1f);
		float e1 = sefx.EffectiveAngle(this);
		float ang = Mathf.Clamp(e1 * (1f / m), 4f, 90f);
		return ang;
	}
	public float CalculateHitSectorDepth(float targetDist) {
		return CalculateHitSectorDepth(targetDist, TrackedTargetObj, TargetPos);
	}
	/// <summary>
	/// Returns half the cone's width at the given distance: a 90 degree angle gives tan(45) = 1, so
	/// at 10 units the result is 10.
	/// </summary>
	public float CalculateHitSectorDepth(float targetDist, GameObject trackedTargetObj, Vector2 targetPos) {
		float ang = CalculateAimAngle(trackedTargetObj, targetPos);
		float rad = ang * Mathf.Deg2Rad * 0.5f;
		float prop = Mathf.Tan(rad);
		float width = prop * targetDist;
		return width;
	}
	public ShipModule Module { get { return this.GetCachedComponent<ShipModule>(); } }
	Ship ParentShip { get { return this.GetCachedComponentInParent<Ship>(); } }

	/// <summary>
	/// Order each frame: spawn a timed shot, drop targets with nothing under them, let auto mode
	/// pick a target, then tick or restart the reload timer.
	/// </summary>
	void Update() {
		if (shotsToMake > 0) {
			// ShootAt sets the timer to 0, so the first queued shot spawns at once from a random
			// barrel tip, and each later shot spawns when the timer runs down again.
			if (shotTimer <= 0) {
				int ind = SolretorRandom.Range(0, BarrelTipCount);
				CreateDamageDealer(ind);
				shotsToMake--;
				shotTimer = shotInterval;
			}
			shotTimer -= Time.deltaTime;
		}
		// A weapon that does not track fires at a fixed point, so the target is cleared once
		// nothing on the hit layers remains there.
		if (!tracksTarget && HasTarget) {
			int collCount = Physics2D.OverlapPointNonAlloc(TargetPos, SolretorShared.Colliders1, ShootAtDamageDealer.HitLayerMask);
			if (collCount <= 0)
				SetTarget(Vector2.zero, null);
		}
		var mod = Module;
		// Auto mode asks the AI for a module target only when there is none; the modules list is
		// rebuilt from null on every call.
		if (mod.autoOn && !HasTarget) {
			Ship sh = ParentShip;
			ShipModule.Type modType = ShipModule.Type.Weapon;
			bool ignoreStealth = false, ignoreCrewDeployment =true;
			List<ShipModule> modules = null;
			if (sh != null) {
				GameObject newTarget = PlaymakerAction.ShipAttackOneModuleAI.ChooseTarget(sh, modType, ignoreStealth, ignoreCrewDeployment, ref modules);
				if (newTarget != null) SetTarget(newTarget.transform.position, newTarget);
			}
		}
		// TargetPos is not refreshed from the tracked object here, so the target is dropped once
		// no ship collider lies under the stored point.
		if (HasTarget) {
			int collCount = Physics2D.OverlapPointNonAlloc(TargetPos, SolretorShared.Colliders1, SolretorMask.Ship);
			if (collCount <= 0) {	// re-acquire target
				SetTarget(Vector2.zero, null);
			}
		}
		// Reload advances only while the module is on, working and in the Default FSM state, at
		// rate 1 or 1 divided by the shrinking multiplier: a 20% bonus gives 1 / 0.8 = 1.25.
		// Otherwise the timer restarts at reloadInterval.
		if (mod.TurnedOnAndIsWorking) { if (mod.Fsm.ActiveStateName == "Default") { reloadTimer.Update(reloadIntervalTakesNoBonuses ? 1f : 1f / WorldRules.GunnerySkillEffects.EffectiveSkillMultiplier(mod, true)); } } else { reloadTimer.Restart(reloadInterval); }
		SecondsSinceLastTargetSwitch += Time.deltaTime;
	}
	/// <summary>
	/// Keys and order must match Load; the turret rotation is written only when rotatingTurret is
	/// set, and Load reads it under the same condition.
	/// </summary>
	public void Save(ES2Writer w) {
		if (rotatingTurret != null) w.Write((Quaternion) rotatingTurret.rotation, "WeaponModule.rotatingTurret.rotation");
		w.Write(        TargetPos, "WeaponModule.targetPos");
		w.Write(      (float) reloadTimer.value, "WeaponModule.reloadTimer");
		w.Write(          shotsToMake, "WeaponModule.shotsToMake");
		w.Write(            shotTimer, "WeaponModule.shotTimer");
		w.Write(activeDamageDealerCount, "WeaponModule.activeDamageDealerCount");
		w.Write(SecondsSinceLastTargetSwitch, "WeaponModule.secondsSinceLastTargetSwitch");
		GoLinker.SaveGoRef(w, TrackedTargetObj, "WeaponModule.targetObj");
	}
	GoLinker goLinker;
	public Transform rotatingTurret;
	/// <summary>
	/// The tracked object is only recorded here; Link must run afterwards, or goLinker is null.
	/// </summary>
	public void Load(ES2Reader r) {
		if (rotatingTurret != null) rotatingTurret.rotation = r.Read<Quaternion>("WeaponModule.rotatingTurret.rotation");
		TargetPos = r.Read<Vector3>("WeaponModule.targetPos");
		reloadTimer.value = r.Read<float>("WeaponModule.reloadTimer");
		shotsToMake = r.Read<int>("WeaponModule.shotsToMake");
		shotTimer = r.Read<float>("WeaponModule.shotTimer");
		activeDamageDealerCount = r.Read<int>("WeaponModule.activeDamageDealerCount");
		SecondsSinceLastTargetSwitch = r.Read<float>("WeaponModule.secondsSinceLastTargetSwitch");
		goLinker = new GoLinker();
		goLinker.LoadGoRef(r, "WeaponModule.targetObj");
	}
	public void Link() {
		TrackedTargetObj = goLinker.LinkGoRef("WeaponModule.targetObj");
		goLinker = null;
	}
}
}
