/*
 * Engine ship module that consumes resources in proportion to distance travelled and produces
 * none. Consumption applies only while its ShipModule is turned on and working.
 * AddDistanceTravelled charges each resource in consumedPerDistance against the owner's player
 * data, and it registers itself as IResourcesPerDistance with whichever Ship parent it currently
 * has.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(ShipModule))]
	public class EngineModule : MonoBehaviourExtended, IResourcesPerDistance, IHasModule
	{
		[SerializeField]
		private ResourceValueGroup consumedPerDistance;
		public ResourceValueGroup ConsumedPerDistance
		{
			get
			{
				return consumedPerDistance;
			}
		}
		public bool IsConsumingPerDistance
		{
			get
			{
				return Module.TurnedOnAndIsWorking;
			}
		}


		public ResourceValueGroup ProducedPerDistance
		{
			get
			{
				return ResourceValueGroup.Empty;
			}
		}
		public bool IsProducingPerDistance
		{
			get { return false; }
		}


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

		/// <summary>
		/// Per-resource carry-over values passed by ref to the consumption helpers, so partial
		/// amounts persist between calls for this engine.
		/// </summary>
		private float fuelDist = 0;
		private float organicsDist = 0;
		private float explosivesDist = 0;
		private float exoticsDist = 0;
		private float syntheticsDist = 0;
		private float metalsDist = 0;
		private float creditsDist = 0f;
		public void AddDistanceTravelled(float delta)
		{
			// An engine that is off or broken, or whose owner has no player data, consumes
			// nothing.
			if (!IsConsumingPerDistance) { return; }

			var pd = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner());
			if (pd == null) { return; }

			string exceptErrMsgPostfix = null;
			bool canMove = false;
			// Six material resources are charged against their pools in a fixed order, and credits
			// are charged against the player data itself.
			ResourceValueGroup.ProcessOneResourceCons(ref canMove, ref fuelDist, delta, consumedPerDistance.fuel, pd.Fuel, exceptErrMsgPostfix);
			ResourceValueGroup.ProcessOneResourceCons(ref canMove, ref organicsDist, delta, consumedPerDistance.organics, pd.Organics, exceptErrMsgPostfix);
			ResourceValueGroup.ProcessOneResourceCons(ref canMove, ref explosivesDist, delta, consumedPerDistance.explosives, pd.Explosives, exceptErrMsgPostfix);
			ResourceValueGroup.ProcessOneResourceCons(ref canMove, ref exoticsDist, delta, consumedPerDistance.exotics, pd.Exotics, exceptErrMsgPostfix);
			ResourceValueGroup.ProcessOneResourceCons(ref canMove, ref syntheticsDist, delta, consumedPerDistance.synthetics, pd.Synthetics, exceptErrMsgPostfix);
			ResourceValueGroup.ProcessOneResourceCons(ref canMove, ref metalsDist, delta, consumedPerDistance.metals, pd.Metals, exceptErrMsgPostfix);
			ResourceValueGroup.ProcessOneCreditCons(ref canMove, ref creditsDist, delta, consumedPerDistance.credits, pd, exceptErrMsgPostfix);
		}

		private Ship lastShip;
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
			// Re-registers if the engine is moved under another Ship.
			this.UpdateRegistrationWithParent<Ship, IResourcesPerDistance>(ref lastShip);
		}
	}
}
