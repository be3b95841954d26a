/*
 * Runs a ship's warp drive as a charge-up countdown. StartWarpingTo checks ship, fuel and power,
 * takes activation fuel from the owner, stores the destination and turns the module on. Each frame
 * Update aborts the warp if the fleet or module fails a check; otherwise it ticks reloadTimer at a
 * skill-scaled rate. At zero a player fleet warps to the stored destination, while any other ship
 * is destroyed with its crew and logged as escaping. EndWarping resets state and refunds fuel on
 * failure, and Link must run after Load to resolve the destination parent.
 */
using UnityEngine;
using SOLRETOR.UI;


namespace SOLRETOR {
	public class WarpModule : MonoBehaviourExtended, IHasModule, ILoadSave
	{
		public ShipModule Module { get { return GetCachedComponent<ShipModule>(); } }

		public Vector2 Destination { get; private set; }
		public Transform DestinationNewParent { get; private set; }

		public bool ShipScheduledForDestroy { get; private set; }

		public int activationFuel;
		public float reloadInterval;
		public CountdownTimer reloadTimer = new CountdownTimer();

		private bool warpAnimTriggered;


		public bool StartWarpingTo (Vector2 targetPos, Transform newParent, bool destroyIntviewShipToo)
		{
			// A non-null message means the warp cannot start, and no fuel has been taken yet.
			if (GetStartCountdownIssueLocalized() != null) return false;

			var module = Module;

			if (activationFuel != 0) {
				var ownerData = PerFrameCache.FindPlayerData(module.Ownership.GetOwner());
				if (ownerData != null) ownerData.Fuel.Consume(activationFuel, tt("warp activation"));
			}

			// This multiplier only shapes the animation timing: the timer restarts with the
			// unscaled reloadInterval and its tick rate comes from UpdateCountdown. E.g. interval
			// 20 and multiplier 2 give a 10 s load animation.
			var skillMult = module.TurnedOnAndIsWorking ? WorldRules.WarpSkillEffects.EffectiveSkillMultiplier(module, false) : 1.0f;
			var actualReloadInterval = reloadInterval / skillMult;

			reloadTimer.Restart(reloadInterval);
			Destination = targetPos;
			DestinationNewParent = newParent;
			module.turnedOn = true;
			SetAnimState(true, destroyIntviewShipToo, actualReloadInterval);
			// Cleared so the new countdown can fire the warp trigger once.
			warpAnimTriggered = false;

			return true;
		}

		public void CancelWarp ()
		{
			EndWarping(false, false);
		}

		public bool CancelAvailable {
			get {
				var set = VisualSettings.Instance;
				// Cancel stays open only until the timer falls to the point where the warp
				// animation starts; with no settings it is open whenever the module is on.
				return Module.turnedOn && (set == null || reloadTimer.value > set.warpAnimStartEarlierSeconds);
			}
		}

		private void EndWarping (bool success, bool destroyIntviewShipToo)
		{
			var module = Module;

			// A failed or cancelled warp refunds the activation fuel taken in StartWarpingTo.
			if (!success && activationFuel != 0) {
				var ownerData = PerFrameCache.FindPlayerData(module.Ownership.GetOwner());
				if (ownerData != null) ownerData.Fuel.Add(activationFuel, tt("warp activation"));
			}

			reloadTimer.Restart(reloadInterval);
			Destination = Vector2.zero;
			DestinationNewParent = null;
			module.turnedOn = false;
			SetAnimState(false, destroyIntviewShipToo, 0f);
		}

		private void SetAnimState (bool warpIsLoading, bool destroyIntviewShipToo, float warpLoadDuration)
		{
			var warpSpeedMult = 0f;

			// Stretches the load animation to fit the time before the warp trigger. E.g. 20 s
			// unstretched, 12 s load and a 2 s early start give 20 / 10 = 2.
			if (warpLoadDuration > 0f) {
				var set = VisualSettings.Instance;
				var theoreticalDuration = (set != null ? set.warpLoadAnimUnstretchedSeconds : 20f);
				var effectiveDuration = warpLoadDuration - (set != null ? set.warpAnimStartEarlierSeconds : 2f);
				warpSpeedMult = theoreticalDuration / effectiveDuration;
			}

			var module = Module;
			var ship = module.Ship;
			var moduleAnim = module.Animator;
			if (moduleAnim != null) {
				moduleAnim.SetBool("warp is loading", warpIsLoading);
				// The multiplier is set only while loading; ending a warp leaves the last value in
				// place.
				if (warpSpeedMult > 0f) moduleAnim.SetFloat("warp speed multiplier", warpSpeedMult);
			}
			var shipAnim = ship.Animator;
			if (shipAnim != null) {
				shipAnim.SetBool("warp destroy ship", destroyIntviewShipToo);
				shipAnim.SetBool("warp is loading", warpIsLoading);
				if (warpSpeedMult > 0f) shipAnim.SetFloat("warp speed multiplier", warpSpeedMult);
			}
			// Only a fleet with a player fleet gets the loading state, while TriggerWarpAnim fires
			// the trigger on any fleet.
			var fleetAnim = (ship.Fleet != null && ship.Fleet.PlayerFleet != null) ? ship.Fleet.Animator : null;
			if (fleetAnim != null) {
				fleetAnim.SetBool("warp is loading", warpIsLoading);
				if (warpSpeedMult > 0f) fleetAnim.SetFloat("warp speed multiplier", warpSpeedMult);
			}
		}

		private void TriggerWarpAnim ()
		{
			var module = Module;
			var ship = module.Ship;

			var moduleAnim = module.Animator;
			if (moduleAnim != null) moduleAnim.SetTrigger("warp");
			var shipAnim = ship.Animator;
			if (shipAnim != null) shipAnim.SetTrigger("warp");

			var prefab = ship.Ownership.GetOwner() == Ownership.Owner.Me ? ship.playerWarpPrefab : ship.nonPlayerWarpPrefab;
			if (prefab != null) {
				// Spawned under the ship's parent rather than the ship, so destroying the ship
				// does not remove it; it is removed after 10 s.
				var go = (GameObject)Instantiate(prefab, ship.transform.parent);
				go.transform.position = ship.transform.position;
				Destroy(go, 10f);
			}

			var fleetAnim = ship.Fleet != null ? ship.Fleet.Animator : null;
			if (fleetAnim != null) fleetAnim.SetTrigger("warp");
		}

		public string GetStartCountdownIssueLocalized ()
		{
			var ship = Module.Ship;
			if (ship == null) return TT("Warpdrive not installed on ship");
			if (ship.Fuel < activationFuel) return TT("Not enough fuel on ship to start warpdrive");
			if (Module.powerConsumed > ship.PowerCapacity) return TT("Not enough power to start warpdrive");
			return null;
		}

		private bool UpdateCountdown ()
		{
			var set = VisualSettings.Instance;
			var timeWhenAnimStarts = (set == null ? 0f : set.warpAnimStartEarlierSeconds);
			// In a good situation the remaining time is cut to the animation start point, so the
			// warp completes after just the animation time.
			if (PerFrameCache.IsGoodSituation && reloadTimer.value > timeWhenAnimStarts) {
				reloadTimer.Restart(timeWhenAnimStarts);
			}

			// A module that is on but not working freezes the countdown with a zero rate; a higher
			// skill multiplier makes it tick faster.
			var timeMultiplier = Module.TurnedOnAndIsWorking ? 1f / WorldRules.WarpSkillEffects.EffectiveSkillMultiplier(Module, true) : 0f;
			return reloadTimer.Update(timeMultiplier);
		}

		private void Start ()
		{
			reloadTimer.Restart(reloadInterval);
			Module.turnedOn = false;
		}

		private void Update ()
		{
			var module = Module;

			// Each unpaused frame while warp is disabled for the owner, the module is overloaded
			// and its overload timer is held at the full value.
			if (!SolretorTime.IsPaused && WarningsVisualizer.WarpIsDisabledForOwner(module.Ownership.GetOwner())) {
				if (!module.IsOverloaded) module.TryCauseOverload(WorldRules.ModuleOverloadFromShieldTime);
				module.overloadTimer.value = WorldRules.ModuleOverloadFromShieldTime;
			}

			if (module.turnedOn) {
				var ship = module.Ship;
				var fleet = ship != null ? ship.Fleet : null;
				// Any failed condition ends the warp as a failure, which refunds the fuel.
				if (fleet == null || !module.HasFullHealth || !module.EnoughOps || module.IsPacked || module.powerConsumed > ship.PowerCapacity) {
					EndWarping(false, false);
				} else {
					var set = VisualSettings.Instance;
					var playerFleet = fleet.PlayerFleet;

					var finished = UpdateCountdown();

					if (finished) {
						if (playerFleet != null) {
							var poi = POI.Current;
							// At such a POI the warp ends as failed, refunding fuel, instead of
							// moving the fleet.
							if (poi != null && poi.SilentlyCancelsWarpAttempsAtTheEnd) {
								EndWarping(false, false);
							} else {
								playerFleet.WarpTo(Destination, DestinationNewParent);
								EndWarping(true, false);
							}
						} else {
							// Crew objects under the ship are destroyed along with it.
							var cachedCrewmembers = PerFrameCache.CachedCrewmembers;
							foreach (var cm in cachedCrewmembers) {
								if (cm != null && cm.transform.IsChildOf(ship.transform)) Destroy(cm.gameObject);
							}
							Destroy(ship.gameObject);

							// Unity defers Destroy to the end of the frame, so EndWarping and the
							// log line below can still read the ship.
							ShipScheduledForDestroy = true;
							EndWarping(true, true);
							if (set != null) {
								StarmapLogPanelUI.Open();
								StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Normal, string.Format(TT(set.enemyShipEscapeLogline), ship.displayName));
							}
						}
					}

					var startTime = (set != null ? set.warpAnimStartEarlierSeconds : 2f);
					// warpAnimTriggered limits this to once per warp and is cleared only by
					// StartWarpingTo.
					if (reloadTimer.value <= startTime && !warpAnimTriggered) {
						TriggerWarpAnim();
						warpAnimTriggered = true;
					}
				}
			}
		}

		public void Save (ES2Writer w)
		{
			w.Write(reloadTimer.value, "WarpModule.reloadTimer");
			w.Write(ShipScheduledForDestroy, "WarpModule.shipScheduledForDestroy");
			w.Write(warpAnimTriggered, "WarpModule.warpAnimTriggered");

			w.Write(Destination, "WarpModule.destination");
			// The parent is stored as a reference and turned back into a Transform in Link.
			GoLinker.SaveGoRef(w, DestinationNewParent, "WarpModule.destinationNewParent");
		}

		public void Load (ES2Reader r)
		{
			reloadTimer.value = r.Read<float>("WarpModule.reloadTimer");
			ShipScheduledForDestroy = r.Read<bool>("WarpModule.shipScheduledForDestroy");
			warpAnimTriggered = r.Read<bool>("WarpModule.warpAnimTriggered");

			Destination = r.Read<Vector2>("WarpModule.destination");
			// Load only records the reference; Link resolves it and drops the linker, so Link must
			// follow Load.
			goLinker = new GoLinker();
			goLinker.LoadGoRef(r, "WarpModule.destinationNewParent");
		}
		private GoLinker goLinker;

		public void Link ()
		{
			DestinationNewParent = goLinker.LinkGoRef<Transform>("WarpModule.destinationNewParent");
			goLinker = null;
		}
	}

}
