/*
 * Reactor component for a ship that hands out power one unit at a time and bills its owner's
 * resources for distance travelled. For power, a caller resets PowerProduced, then calls
 * RequestOnePower until it returns false. For distance, the component registers with its parent
 * Ship as an IResourcesPerDistance so that distance deltas can reach AddDistanceTravelled. Update
 * keeps that registration in step if the parent Ship changes.
 */
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(ShipModule))]
	public class ReactorModule : MonoBehaviourExtended, IPowerProvider, IResourcesPerDistance, IHasModule
	{
		public int powerCapacity;
		[Tooltip("How much power is produced in addition when this reactor is overcharged")]
		public int overchargePowerCapacityAdd = 2;

		[SerializeField] private ResourceValueGroup consumedPerDistance;

		private float fuelDist = 0;// fractional part
		/// <summary>
		/// Like fuelDist, each of these is passed by ref, so any state the consumption call keeps
		/// persists between calls.
		/// </summary>
		private float organicsDist = 0;
		private float explosivesDist = 0;
		private float exoticsDist = 0;
		private float syntheticsDist = 0;
		private float metalsDist = 0;
		private float creditsDist = 0;

		/// <summary>
		/// Passed by ref in Update so the registration can follow a change of parent Ship.
		/// </summary>
		private Ship lastShip = null;

		public ShipModule Module
		{
			get
			{
				return this.GetCachedComponent<ShipModule>();
			}
		}
		public string DisplayNameLocalized
		{
			get
			{
				return Module.DisplayNameLocalized;
			}
		}
		public Vector2 Position
		{
			get
			{
				return transform.position;
			}
		}

		#region IPowerProvider

		/// <summary>
		/// Example: powerCapacity 3 with the module overcharged and overchargePowerCapacityAdd 2
		/// gives 5; a missing module counts as not overcharged and gives 3.
		/// </summary>
		public int PowerCapacity { get { var module = Module; return powerCapacity + (module != null && module.IsOvercharged ? overchargePowerCapacityAdd : 0); } }
		public int PowerProduced { get; private set; }
		public bool ProvidesPower { get { return Module.TurnedOnAndIsWorking; } }

		public void ResetPower()
		{
			PowerProduced = 0;
		}

		/// <summary>
		/// With capacity 5, five calls after ResetPower succeed and the sixth fails. Any call fails
		/// while the module is off or not working.
		/// </summary>
		public bool RequestOnePower()
		{
			if (PowerProduced >= PowerCapacity || !Module.TurnedOnAndIsWorking) {
				return false;
			}

			++PowerProduced;
			return true;
		}

		#endregion

		#region IResourcesPerDistance

		public ResourceValueGroup ConsumedPerDistance { get { return consumedPerDistance; } }
		public bool IsConsumingPerDistance { get { return Module.TurnedOnAndIsWorking; } }

		public ResourceValueGroup ProducedPerDistance { get { return ResourceValueGroup.Empty; } }
		public bool IsProducingPerDistance { get { return false; } }

		public void AddDistanceTravelled(float delta)
		{
			if (!IsConsumingPerDistance) {
				return;
			}

			// Without player data for the owner, nothing is charged and the stored per-resource
			// state is left unchanged.
			var owner = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner());
			if (owner == null) {
				return;
			}

			string abilityUsedId = null;

			// Shared across all seven calls but not read afterwards in this method.
			bool haveAnyConsumed = false;
			ResourceValueGroup.ProcessOneResourceCons(ref haveAnyConsumed, ref fuelDist, delta, consumedPerDistance.fuel, owner.Fuel, abilityUsedId);
			ResourceValueGroup.ProcessOneResourceCons(ref haveAnyConsumed, ref organicsDist, delta, consumedPerDistance.organics, owner.Organics, abilityUsedId);
			ResourceValueGroup.ProcessOneResourceCons(ref haveAnyConsumed, ref explosivesDist, delta, consumedPerDistance.explosives, owner.Explosives, abilityUsedId);
			ResourceValueGroup.ProcessOneResourceCons(ref haveAnyConsumed, ref exoticsDist, delta, consumedPerDistance.exotics, owner.Exotics, abilityUsedId);
			ResourceValueGroup.ProcessOneResourceCons(ref haveAnyConsumed, ref syntheticsDist, delta, consumedPerDistance.synthetics, owner.Synthetics, abilityUsedId);
			ResourceValueGroup.ProcessOneResourceCons(ref haveAnyConsumed, ref metalsDist, delta, consumedPerDistance.metals, owner.Metals, abilityUsedId);
			// Credits go through a separate call that takes the whole owner record rather than a
			// single resource.
			ResourceValueGroup.ProcessOneCreditCons(ref haveAnyConsumed, ref creditsDist, delta, consumedPerDistance.credits, owner, abilityUsedId);
		}

		#endregion

		private void OnEnable()
		{
			this.RegisterWithParent<Ship, IResourcesPerDistance>(false);
		}

		private void OnDisable()
		{
			this.UnRegisterWithParent<Ship, IResourcesPerDistance>(false);
		}

		private void Update()
		{
			this.UpdateRegistrationWithParent<Ship, IResourcesPerDistance>(ref lastShip);
		}
	}
}
