/*
 * Tracks seven resource kinds: a value struct for amounts, per-player pools, and ship container
 * components that hold the units. ResourceValueGroup checks amounts against player data or a ship,
 * then consumes or produces them, scaling and rounding each amount up. PlayerResource gets and
 * changes its own resource through delegates bound to one resource's fields on ContainerModule. It
 * spreads changes one unit at a time across matching containers via ContainerModule.GiveOrTake,
 * and keeps units that fit nowhere as a tracked Surplus. Container components also leak units each
 * frame while damaged, draw fill bars, and save their amounts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using Extensions;
using System.Linq;

namespace SOLRETOR
{
	/// <summary>
	/// Amounts of seven resources kept as floats, so they can be scaled by a multiplier; every
	/// spending or producing method rounds each scaled amount up to whole units.
	/// </summary>
	[Serializable]
	public struct ResourceValueGroup
	{
		public float fuel;
		public float organics;
		public float explosives;
		public float exotics;
		public float synthetics;
		public float metals;
		public float credits;

		/// <summary>
		/// All-zero group, the same value the struct's default gives.
		/// </summary>
		public static ResourceValueGroup Empty
		{
			get
			{
				return default(ResourceValueGroup);
			}
		}

		public bool IsEmpty
		{
			get
			{
				// Exact float comparison, so a leftover such as 0.0001 from scaling counts as not
				// empty.
				return fuel == 0f && organics == 0f && explosives == 0f && exotics == 0f && synthetics == 0f && metals == 0 && credits == 0f;
			}
		}

		/// <summary>
		/// Adds field by field; subtraction and scaling below follow the same pattern and may give
		/// negative amounts, which no operator clamps.
		/// </summary>
		public static ResourceValueGroup operator +(ResourceValueGroup a, ResourceValueGroup b)
		{
			return new ResourceValueGroup
			{
				fuel = a.fuel + b.fuel,
				organics = a.organics + b.organics,
				explosives = a.explosives + b.explosives,
				exotics = a.exotics + b.exotics,
				synthetics = a.synthetics + b.synthetics,
				metals = a.metals + b.metals,
				credits = a.credits + b.credits,
			};
		}

		public static ResourceValueGroup operator -(ResourceValueGroup a, ResourceValueGroup b)
		{
			return new ResourceValueGroup
			{
				fuel = a.fuel - b.fuel,
				organics = a.organics - b.organics,
				explosives = a.explosives - b.explosives,
				exotics = a.exotics - b.exotics,
				synthetics = a.synthetics - b.synthetics,
				metals = a.metals - b.metals,
				credits = a.credits - b.credits,
			};
		}

		public static ResourceValueGroup operator *(ResourceValueGroup a, float b)
		{
			return new ResourceValueGroup
			{
				fuel = a.fuel * b,
				organics = a.organics * b,
				explosives = a.explosives * b,
				exotics = a.exotics * b,
				synthetics = a.synthetics * b,
				metals = a.metals * b,
				credits = a.credits * b,
			};
		}

		/// <summary>
		/// Rounds each field in place; on a struct this changes only the variable it is called on,
		/// not copies taken earlier.
		/// </summary>
		public void RoundSelf()
		{
			fuel = Mathf.Round(fuel);
			organics = Mathf.Round(organics);
			explosives = Mathf.Round(explosives);
			exotics = Mathf.Round(exotics);
			synthetics = Mathf.Round(synthetics);
			metals = Mathf.Round(metals);
			credits = Mathf.Round(credits);
		}

		/// <summary>
		/// Format gets the localized name as {0} and the scaled amount as {1}. The zero test uses
		/// the unscaled amount, so a nonzero amount with mult 0 still appends a line showing 0.
		/// </summary>
		public void AppendToStringBuilderLocalized(StringBuilder sb, string format, float mult)
		{
			if (fuel != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Fuel"), fuel * mult);
			}
			if (organics != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Organics"), organics * mult);
			}
			if (explosives != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Explosives"), explosives * mult);
			}
			if (exotics != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Exotics"), exotics * mult);
			}
			if (synthetics != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Synthetics"), synthetics * mult);
			}
			if (metals != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Metals"), metals * mult);
			}
			if (credits != 0f)
			{
				sb.AppendFormat(format, Localization.TT("Credits"), credits * mult);
			}
		}

		/// <summary>
		/// Checks each resource on its own against the player's Total, containers plus surplus.
		/// Needs round up, e.g. fuel 2.1 with mult 1 needs 3 units. A need of zero or less always
		/// passes.
		/// </summary>
		public EnoughResourcesCheckResult CheckHasEnough(PlayerData pd, float mult = 1f)
		{
			if (pd == null)
			{
				// No player data: the result is built from false.
				return new EnoughResourcesCheckResult(false);
			}
			int fuelNeeded = Mathf.CeilToInt(fuel * mult);
			int organicsNeeded = Mathf.CeilToInt(organics * mult);
			int explosivesNeeded = Mathf.CeilToInt(explosives * mult);
			int exoticsNeeded = Mathf.CeilToInt(exotics * mult);
			int syntheticsNeeded = Mathf.CeilToInt(synthetics * mult);
			int metalsNeeded = Mathf.CeilToInt(metals * mult);
			int creditsNeeded = Mathf.CeilToInt(credits * mult);
			return new EnoughResourcesCheckResult
			{
				fuel = (fuelNeeded <= 0 || fuelNeeded <= pd.Fuel.Total),
				organics = (organicsNeeded <= 0 || organicsNeeded <= pd.Organics.Total),
				explosives = (explosivesNeeded <= 0 || explosivesNeeded <= pd.Explosives.Total),
				exotics = (exoticsNeeded <= 0 || exoticsNeeded <= pd.Exotics.Total),
				synthetics = (syntheticsNeeded <= 0 || syntheticsNeeded <= pd.Synthetics.Total),
				metals = (metalsNeeded <= 0 || metalsNeeded <= pd.Metals.Total),
				credits = (creditsNeeded <= 0 || creditsNeeded <= pd.Credits)
			};
		}

		/// <summary>
		/// Like the player check, but each resource is measured against the ship's own count plus
		/// the player's surplus. Credits come only from the player data, so with no player data any
		/// positive credit cost fails.
		/// </summary>
		public EnoughResourcesCheckResult CheckHasEnough(Ship s, float mult, PlayerData includeSurplusFrom)
		{
			if (s == null)
			{
				return new EnoughResourcesCheckResult(false);
			}
			int fuelNeeded = Mathf.CeilToInt(fuel * mult);
			int organicsNeeded = Mathf.CeilToInt(organics * mult);
			int explosivesNeeded = Mathf.CeilToInt(explosives * mult);
			int exoticsNeeded = Mathf.CeilToInt(exotics * mult);
			int syntheticsNeeded = Mathf.CeilToInt(synthetics * mult);
			int metalsNeeded = Mathf.CeilToInt(metals * mult);
			int creditsNeeded = Mathf.CeilToInt(credits * mult);
			return new EnoughResourcesCheckResult
			{
				fuel = (fuelNeeded <= 0 || fuelNeeded <= s.Fuel + ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Fuel.Surplus)),
				organics = (organicsNeeded <= 0 || organicsNeeded <= s.Organics + ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Organics.Surplus)),
				explosives = (explosivesNeeded <= 0 || explosivesNeeded <= s.Explosives + ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Explosives.Surplus)),
				exotics = (exoticsNeeded <= 0 || exoticsNeeded <= s.Exotics + ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Exotics.Surplus)),
				synthetics = (syntheticsNeeded <= 0 || syntheticsNeeded <= s.Synthetics + ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Synthetics.Surplus)),
				metals = (metalsNeeded <= 0 || metalsNeeded <= s.Metals + ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Metals.Surplus)),
				credits = (creditsNeeded <= 0 || creditsNeeded <= ((includeSurplusFrom == null) ? 0 : includeSurplusFrom.Credits))
			};
		}

		/// <summary>
		/// Checks space only for the six stored resources; credits have no capacity and are
		/// ignored. Example: metals 4.2 needs 5; if SoftMax is 20 and Total is 16, FreeSpace is 4
		/// and the whole result is false.
		/// </summary>
		public bool CheckHasEnoughFreeSpace(PlayerData pd, float mult)
		{
			if (pd == null)
			{
				return false;
			}
			int fuelNeeded = Mathf.CeilToInt(fuel * mult);
			int organicsNeeded = Mathf.CeilToInt(organics * mult);
			int explosivesNeeded = Mathf.CeilToInt(explosives * mult);
			int exoticsNeeded = Mathf.CeilToInt(exotics * mult);
			int syntheticsNeeded = Mathf.CeilToInt(synthetics * mult);
			int metalsNeeded = Mathf.CeilToInt(metals * mult);
			bool fuelFits = fuelNeeded <= 0 || fuelNeeded <= pd.Fuel.FreeSpace;
			bool organicsFits = organicsNeeded <= 0 || organicsNeeded <= pd.Organics.FreeSpace;
			bool explosivesFits = explosivesNeeded <= 0 || explosivesNeeded <= pd.Explosives.FreeSpace;
			bool exoticsFits = exoticsNeeded <= 0 || exoticsNeeded <= pd.Exotics.FreeSpace;
			bool syntheticsFits = syntheticsNeeded <= 0 || syntheticsNeeded <= pd.Synthetics.FreeSpace;
			bool metalsFits = metalsNeeded <= 0 || metalsNeeded <= pd.Metals.FreeSpace;
			return fuelFits && organicsFits && explosivesFits && exoticsFits && syntheticsFits && metalsFits;
		}

		public bool ConsumeFrom(PlayerData pd, float mult, string reasonToDisplay)
		{
			// The check result is tested as a bool here. Every resource is checked before any is
			// taken, so a shortage changes nothing.
			if (!CheckHasEnough(pd, mult))
			{
				return false;
			}
			// A negative scaled amount reaches PlayerResource.Consume, which logs a warning and
			// skips that resource.
			pd.Fuel.Consume(Mathf.CeilToInt(fuel * mult), reasonToDisplay);
			pd.Organics.Consume(Mathf.CeilToInt(organics * mult), reasonToDisplay);
			pd.Explosives.Consume(Mathf.CeilToInt(explosives * mult), reasonToDisplay);
			pd.Exotics.Consume(Mathf.CeilToInt(exotics * mult), reasonToDisplay);
			pd.Synthetics.Consume(Mathf.CeilToInt(synthetics * mult), reasonToDisplay);
			pd.Metals.Consume(Mathf.CeilToInt(metals * mult), reasonToDisplay);
			// Credits are a plain number, so a negative credit amount raises them here.
			pd.Credits -= Mathf.CeilToInt(credits * mult);
			return true;
		}

		public bool ConsumeFrom(Ship ship, float mult, string reasonToDisplay, PlayerData useSurplusFrom)
		{
			if (!CheckHasEnough(ship, mult, useSurplusFrom))
			{
				return false;
			}

			// Each resource is taken from the player's surplus first, and only the rest is taken
			// from the ship's own field.
			int fuelConsumed = ConsumeFromOne(fuel, mult, reasonToDisplay, useSurplusFrom == null ? null : useSurplusFrom.Fuel);
			if (fuelConsumed != 0) ship.Fuel -= fuelConsumed;

			int organicsConsumed = ConsumeFromOne(organics, mult, reasonToDisplay, useSurplusFrom == null ? null : useSurplusFrom.Organics);
			if (organicsConsumed != 0) ship.Organics -= organicsConsumed;

			int explosivesConsumed = ConsumeFromOne(explosives, mult, reasonToDisplay, useSurplusFrom == null ? null : useSurplusFrom.Explosives);
			if (explosivesConsumed != 0) ship.Explosives -= explosivesConsumed;

			int exoticsConsumed = ConsumeFromOne(exotics, mult, reasonToDisplay, useSurplusFrom == null ? null : useSurplusFrom.Exotics);
			if (exoticsConsumed != 0) ship.Exotics -= exoticsConsumed;

			int syntheticsConsumed = ConsumeFromOne(synthetics, mult, reasonToDisplay, useSurplusFrom == null ? null : useSurplusFrom.Synthetics);
			if (syntheticsConsumed != 0) ship.Synthetics -= syntheticsConsumed;

			int metalsConsumed = ConsumeFromOne(metals, mult, reasonToDisplay, useSurplusFrom == null ? null : useSurplusFrom.Metals);
			if (metalsConsumed != 0) ship.Metals -= metalsConsumed;

			// Credits live only on the player data, so with no player data they are not charged at
			// all. The balance is floored at zero.
			int creditsCost = Mathf.CeilToInt(credits * mult);
			if (creditsCost > 0 && useSurplusFrom != null)
			{
				useSurplusFrom.creditsChangeReasons.Add(reasonToDisplay);
				useSurplusFrom.Credits = Mathf.Max(0, useSurplusFrom.Credits - creditsCost);
			}

			return true;
		}

		/// <summary>
		/// Returns how much the ship must still pay after surplus. Example: amount 2.5 and mult 2
		/// give 5; with surplus 3, the surplus pays 3 and the ship pays 2.
		/// </summary>
		private static int ConsumeFromOne(float amount, float mult, string reasonToDisplay, PlayerResource useSurplusFromResource)
		{
			int consumeTotal = Mathf.CeilToInt(amount * mult);
			// The reason is logged whenever something is owed and a surplus pool is given, even if
			// the pool pays nothing. The later Consume gets a null reason, so the reason is not
			// logged twice.
			if (consumeTotal != 0 && useSurplusFromResource != null) useSurplusFromResource.changeReasons.Add(reasonToDisplay);
			// With a negative total, Min returns the total itself, so the ship's share becomes 0
			// and nothing changes. Without a pool, the negative share raises the ship's stock.
			int surplusUsed = useSurplusFromResource == null ? 0 : Mathf.Min(useSurplusFromResource.Surplus, consumeTotal);
			int shipConsumed = consumeTotal - surplusUsed;
			if (surplusUsed > 0) useSurplusFromResource.Consume(surplusUsed, null);
			return shipConsumed;
		}

		/// <summary>
		/// Goes through PlayerResource.Add, which places units into containers and keeps overflow
		/// as surplus. A negative amount is turned into a Consume there.
		/// </summary>
		public void ProduceTo(PlayerData pd, float mult, string reasonToDisplay)
		{
			pd.Fuel.Add(Mathf.CeilToInt(fuel * mult), reasonToDisplay);
			pd.Organics.Add(Mathf.CeilToInt(organics * mult), reasonToDisplay);
			pd.Explosives.Add(Mathf.CeilToInt(explosives * mult), reasonToDisplay);
			pd.Exotics.Add(Mathf.CeilToInt(exotics * mult), reasonToDisplay);
			pd.Synthetics.Add(Mathf.CeilToInt(synthetics * mult), reasonToDisplay);
			pd.Metals.Add(Mathf.CeilToInt(metals * mult), reasonToDisplay);
			
			if (credits != 0)
			{
				// Credits are floored at zero, so a negative credit production can't drive the
				// balance below zero.
				pd.Credits = Mathf.Max(0, pd.Credits + Mathf.CeilToInt(credits * mult));
				pd.creditsChangeReasons.Add(reasonToDisplay);
			}
		}

		/// <summary>
		/// Takes one unit each time the distance travelled passes 1/consPerMeter. Example:
		/// consPerMeter 0.5 gives an interval of 2; dist 1.5 plus delta 0.7 is 2.2, so one unit is
		/// taken and dist falls to 0.2. At most one unit is taken per call, and any extra distance
		/// carries over.
		/// </summary>
		public static void ProcessOneResourceCons(ref bool notConsuming, ref float dist, float delta, float consPerMeter, PlayerResource pr, string reason)
		{
			if (consPerMeter <= 0)
				return;

			dist += delta;
			if (dist > 1f / consPerMeter)
			{
				if (pr != null)
				{
					if (pr.Total <= 0)
					{
						// An empty pool flags notConsuming but still uses up the interval, so no
						// debt builds while it is empty.
						notConsuming = true;
					}
					else
					{
						pr.Consume(1, reason);
						notConsuming = false;
					}
				}
				dist -= 1f / consPerMeter;
			}
		}

		/// <summary>
		/// Same distance rule as the resource version, paid from the player's credit balance one
		/// credit at a time.
		/// </summary>
		public static void ProcessOneCreditCons(ref bool notConsuming, ref float dist, float delta, float consPerMeter, PlayerData pd, string reason)
		{
			if (consPerMeter <= 0)
				return;

			dist += delta;
			if (dist > 1f / consPerMeter)
			{
				if (pd != null)
				{
					if (pd.Credits <= 0)
					{
						notConsuming = true;
					}
					else
					{
						pd.Credits--;
						pd.creditsChangeReasons.Add(reason);
						notConsuming = false;
					}
				}
				dist -= 1f / consPerMeter;
			}
		}
	}

	/// <summary>
	/// A player's pool of one resource. The containers are found by a filter, and amounts are read,
	/// capped and changed through delegates given to the constructor. Surplus holds units that did
	/// not fit in any container, and Total counts both.
	/// </summary>
	public class PlayerResource
	{
		public PlayerResource(string name, Predicate<ShipModule> filter, Func<ContainerModule, int> get,
			Func<ContainerModule, int> getMax, Action<ContainerModule, int, string> set,
			Func<ContainerModule, bool> addOne, Func<ContainerModule, bool> takeOne)
		{
			this.Name = name;
			this.filter = filter;
			this.get = get;
			this.getMax = getMax;
			this.set = set;
			this.addOne = addOne;
			this.takeOne = takeOne;
		}

		public string Name
		{
			get;
			protected set;
		}

		public int Surplus
		{
			get;
			protected set;
		}

		public int SoftMax
		{
			get {
				// Sums capacity over the modules that pass the filter in this frame's module
				// cache.
				return ContainerModule.Sum(filter, getMax);
			}
		}

		public int InContainers
		{
			get {
				return ContainerModule.Sum(filter, get);
			}
		}

		public int Total
		{
			get {
				return InContainers + Surplus;
			}
		}

		public int FreeSpace
		{
			get
			{
				// Floored at zero, because surplus can push Total above SoftMax.
				return Mathf.Max(0, SoftMax - Total);
			}
		}

		public bool TrackSurplus
		{
			get { return trackSurplus; }
			set
			{
				trackSurplus = value;
				// Switching tracking off throws the current surplus away.
				if (!value) Surplus = 0;
			}
		}

		/// <summary>
		/// Drains the given container first. Example: the container holds 3 and amount is 5, so it
		/// is set to 0 and the other 2 go through the general Consume. In that split case the
		/// reason is logged twice.
		/// </summary>
		public bool Consume(int amount, ContainerModule firstPriorityContainer, string reason)
		{
			if (amount > 0 && firstPriorityContainer != null)
			{
				int conInMax = get(firstPriorityContainer);
				conInMax -= amount;
				if (!string.IsNullOrEmpty(reason))
					changeReasons.Add(reason);
				if (conInMax < 0)
				{
					amount = -conInMax;
					set(firstPriorityContainer, 0, reason);
				}
				else
				{
					set(firstPriorityContainer, conInMax, reason);
					// Only the priority container is touched when it covers the whole amount.
					return true;
				}
			}
			return Consume(amount, reason);
		}

		public bool Consume(int amount, string reason)
		{
			// Zero always succeeds; negative amounts are refused rather than turned into an add.
			if (amount == 0) return true;
			if (amount < 0)
			{
				Debug.LogWarning("Trying to consume negative amount of " + Name + ", ignoring. amount=" + amount + ". reason=" + reason);
				return false;
			}
			if (TrackSurplus)
			{
				// Surplus pays first, so container units are kept while loose surplus exists.
				int consumedSurplus = Mathf.Min(Surplus, amount);
				Surplus -= consumedSurplus;
				amount -= consumedSurplus;
			}
			// A negative delta makes GiveOrTake take units; any nonzero result is the count it
			// could not take.
			int left = ContainerModule.GiveOrTake(filter, -amount, addOne, takeOne);
			if (!string.IsNullOrEmpty(reason))
				changeReasons.Add(reason);
			if (left != 0)
			{
				// Units already taken stay taken when this fails; callers are expected to check
				// first.
				Debug.LogError("Couldn't take the remaining " + (-left) + " " + Name + ". Always check if can consume before actually consuming resource! Tried to take " + amount + ". reason=" + reason);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Units are handed out one by one to matching containers that have room. Whatever does not
		/// fit becomes surplus when tracking is on, and is dropped otherwise.
		/// </summary>
		public void Add(int amount, string reason)
		{
			if (amount == 0) return;
			if (amount < 0)
			{
				Debug.LogWarning("Trying to Add negative amount of " + Name + ", converting this to Consume action. amount=" + amount + ". reason=" + reason);
				Consume(-amount, reason);
				return;
			}
			int left = ContainerModule.GiveOrTake(filter, amount, addOne, takeOne);
			if (TrackSurplus)
			{
				Surplus += left;
			}
			if (!string.IsNullOrEmpty(reason))
				changeReasons.Add(reason);
		}

		public void Set(int amount, string reason)
		{
			// The change is measured against Total, so surplus is counted and is used up first
			// when the delta is negative.
			int delta = amount - Total;
			if (delta > 0)
			{
				Add(delta, reason);
			}
			else if (delta < 0)
			{
				Consume(-delta, reason);
			}
		}

		/// <summary>
		/// Never takes the last unit. Example: Total 5 and amount 7 consume 4 and leave 1. An empty
		/// pool returns true only for a request of zero.
		/// </summary>
		public bool ConsumeButNotAll(int amount, string reason)
		{
			int total = Total;
			if (total <= 0) return amount == 0;
			return Consume(amount < total ? amount : total - 1, reason);
		}

		public void SetToPercent(float percent, string reason)
		{
			// Scales the whole Total. Example: Total 40 at 25 percent sets the pool to 10, and the
			// cut comes out of surplus first.
			Set(Mathf.RoundToInt(Mathf.Max(Total * percent / 100, 0)), reason);
		}

		public void SetToPercentFromSoftMax(float percent, string reason)
		{
			Set(Mathf.RoundToInt(Mathf.Max(SoftMax * percent / 100, 0)), reason);
		}

		/// <summary>
		/// Scales each matching container by its own amount and writes it straight through the set
		/// delegate, then clears the surplus.
		/// </summary>
		public void SetToPercentIndividually(float percent, string reason)
		{
			foreach (var module in PerFrameCache.CachedModules)
			{
				if (filter(module))
				{
					var con = module.Container;
					set(con, Mathf.RoundToInt(Mathf.Max(get(con) * percent / 100, 0)), reason);
				}
			}
			Surplus = 0;
		}

		/// <summary>
		/// Sets each matching container to a percentage of its own capacity, then clears the
		/// surplus.
		/// </summary>
		public void SetToPercentFromSoftMaxIndividually(float percent, string reason)
		{
			foreach (var module in PerFrameCache.CachedModules)
			{
				if (filter(module))
				{
					var con = module.Container;
					set(con, Mathf.RoundToInt(Mathf.Max(getMax(con) * percent / 100, 0)), reason);
				}
			}
			Surplus = 0;
		}

		/// <summary>
		/// Fills containers up to capacity, in cache order, from the surplus. A container already
		/// over capacity gives negative space and is skipped.
		/// </summary>
		public void DistributeSurplus(bool dumpExcess)
		{
			if (Surplus <= 0) return;

			foreach (var module in PerFrameCache.CachedModules)
			{
				if (filter(module))
				{
					var con = module.Container;

					// calculate how much we can add
					int space = getMax(con) - get(con);
					int freeToUse = Mathf.Min(space, Surplus);

					// apply and decrease surplus
					if (freeToUse > 0)
					{
						set(con, get(con) + freeToUse, null);
						Surplus -= freeToUse;
					}
				}
			}

			// Without dumpExcess, what did not fit stays as surplus.
			if (dumpExcess)
			{
				// just dump the rest;
				Surplus = 0;
			}
		}

		/// <summary>
		/// Trims only once per call, taking the oldest entries from the front, so 45 reasons drop
		/// to 35, which is still over 30.
		/// </summary>
		public void PruneChangeReasons(int maxCount = 30, int reasonsToRemoveIfOverMax = 10)
		{
			// only allow this number of reasons
			if (changeReasons.Count > maxCount)
				changeReasons.RemoveRange(0, reasonsToRemoveIfOverMax);
		}

		/// <summary>
		/// Ignored while tracking is off, which keeps Surplus at 0.
		/// </summary>
		public void RestoreState(int surplus)
		{
			if (TrackSurplus)
				Surplus = surplus;
		}

		/// <summary>
		/// Moves everything in one container into the other unpacked containers of the target
		/// owner, then empties the source.
		/// </summary>
		public void RedistributeTo(ContainerModule fromContainer, Ownership.Owner toOwner)
		{
			int oldAmount = get(fromContainer);
			if (oldAmount == 0)
			{
				return;
			}

			// The filter leaves out the source container, so moved units can't land back in it
			// before it is zeroed.
			int overflow = ContainerModule.GiveOrTake(
				m => m != null && !m.IsPacked && m.Container != null && m.Container != fromContainer &&
					 m.Ownership.GetOwner() == toOwner,
				oldAmount, addOne, takeOne);

			set(fromContainer, 0, null);

			// Units that fit nowhere are kept as surplus when tracking is on, and are lost
			// otherwise.
			if (overflow != 0 && TrackSurplus)
			{
				Surplus += overflow;
			}
		}

		/// <summary>
		/// Moves the six stored resources, but not credits, into the pools of the target owner's
		/// player data.
		/// </summary>
		public static void RedistributeAllTo(ContainerModule fromContainer, Ownership.Owner toOwner)
		{
			PlayerData pdTo = PerFrameCache.FindPlayerData(toOwner);
			pdTo.Fuel.RedistributeTo(fromContainer, toOwner);
			pdTo.Organics.RedistributeTo(fromContainer, toOwner);
			pdTo.Explosives.RedistributeTo(fromContainer, toOwner);
			pdTo.Exotics.RedistributeTo(fromContainer, toOwner);
			pdTo.Synthetics.RedistributeTo(fromContainer, toOwner);
			pdTo.Metals.RedistributeTo(fromContainer, toOwner);
		}

		/// <summary>
		/// Log of reasons shown for changes. Appended by Consume, Add and the ResourceValueGroup
		/// helpers, and trimmed only by PruneChangeReasons.
		/// </summary>
		public List<string> changeReasons = new List<string>();
		private Predicate<ShipModule> filter;
		private Func<ContainerModule, int> get;
		private Func<ContainerModule, int> getMax;
		private Action<ContainerModule, int, string> set;
		private Func<ContainerModule, bool> addOne;
		private Func<ContainerModule, bool> takeOne;

		/// <summary>
		/// Tracking starts on, so overflow is kept from the first Add.
		/// </summary>
		private bool trackSurplus = true;
	}

	/// <summary>
	/// Leak settings for one resource: a rate and a localized reason shown for lost units.
	/// </summary>
	[Serializable]
	public class ResourceLeak
	{
		public float speed;
		[Localized]
		public string displayReason;

		/// <summary>
		/// The timer grows by speed per second and takes one unit from the pool, this container
		/// first, once it reaches 1. Example: speed 2 loses about one unit every half second.
		/// Resetting to 0 drops any part beyond 1, and the timer still resets when the pool is
		/// empty.
		/// </summary>
		public void DoLeak(PlayerResource playerResource, ContainerModule container, ref float leakTimer)
		{
			if (leakTimer >= 1)
			{
				if (playerResource.Total > 0)
				{
					playerResource.Consume(1, container, displayReason);
				}
				leakTimer = 0;
			}
			leakTimer += Time.deltaTime * speed;
		}
	}

	/// <summary>
	/// One container module on a ship, with amount, capacity, fill bar and leak flag for each of
	/// six resources. PlayerResource pools read and change these fields.
	/// </summary>
	[RequireComponent(typeof(ShipModule))]
	public class ContainerModule : MonoBehaviourExtended, ICanLeakResource, IHasModule, ILoadSave
	{
		public ShipModule Module
		{
			get { return this.GetCachedComponent<ShipModule>(true, false); }
		}

		[Space]
		public int Fuel;
		public int MaxFuel;
		public SpriteRenderer fuelVisualizer;
		public bool fuelCanLeak;

		[Space]
		public int Organics;
		public int MaxOrganics;
		public SpriteRenderer organicsVisualizer;
		public bool organicsCanLeak;

		[Space]
		public int Explosives;
		public int MaxExplosives;
		public SpriteRenderer explosivesVisualizer;
		public bool explosivesCanLeak;

		[Space]
		public int Exotics;
		public int MaxExotics;
		public SpriteRenderer exoticsVisualizer;
		public bool exoticsCanLeak;

		[Space]
		public int Synthetics;
		public int MaxSynthetics;
		public SpriteRenderer syntheticsVisualizer;
		public bool syntheticsCanLeak;

		[Space]
		public int Metals;
		public int MaxMetals;
		public SpriteRenderer metalsVisualizer;
		public bool metalsCanLeak;

		public bool FuelIsLeaking
		{
			// Leaks only when allowed, when the container is not empty, and when the module is
			// damaged. The same rule holds for the other five resources.
			get { return fuelCanLeak && Fuel != 0 && !Module.HasFullHealth; }
		}

		public bool OrganicsIsLeaking
		{
			get { return organicsCanLeak && Organics != 0 && !Module.HasFullHealth; }
		}

		public bool ExplosivesIsLeaking
		{
			get { return explosivesCanLeak && Explosives != 0 && !Module.HasFullHealth; }
		}

		public bool ExoticsIsLeaking
		{
			get { return exoticsCanLeak && Exotics != 0 && !Module.HasFullHealth; }
		}

		public bool SyntheticsIsLeaking
		{
			get { return syntheticsCanLeak && Synthetics != 0 && !Module.HasFullHealth; }
		}

		public bool MetalsIsLeaking
		{
			get { return metalsCanLeak && Metals != 0 && !Module.HasFullHealth; }
		}

		public bool SomethingIsLeaking
		{
			get {
				return FuelIsLeaking || OrganicsIsLeaking || ExplosivesIsLeaking || ExoticsIsLeaking || SyntheticsIsLeaking || MetalsIsLeaking;
			}
		}

		/// <summary>
		/// One-unit step capped by capacity. The public wrappers have the Func&lt;ContainerModule,
		/// bool&gt; shape that GiveOrTake takes for adding units.
		/// </summary>
		private static bool AddOne(ref int resource, int maxResource)
		{
			if (resource < maxResource)
			{
				resource++;
				return true;
			}
			return false;
		}

		public bool AddOneFuel() { return AddOne(ref Fuel, MaxFuel); }
		public bool AddOneOrganics() { return AddOne(ref Organics, MaxOrganics); }
		public bool AddOneExplosives() { return AddOne(ref Explosives, MaxExplosives); }
		public bool AddOneExotics() { return AddOne(ref Exotics, MaxExotics); }
		public bool AddOneSynthetics() { return AddOne(ref Synthetics, MaxSynthetics); }
		public bool AddOneMetals() { return AddOne(ref Metals, MaxMetals); }

		/// <summary>
		/// One-unit step floored at zero, used the same way for taking units.
		/// </summary>
		private static bool TakeOne(ref int resource)
		{
			if (resource > 0)
			{
				resource--;
				return true;
			}
			return false;
		}

		public bool TakeOneFuel() { return TakeOne(ref Fuel); }
		public bool TakeOneOrganics() { return TakeOne(ref Organics); }
		public bool TakeOneExplosives() { return TakeOne(ref Explosives); }
		public bool TakeOneExotics() { return TakeOne(ref Exotics); }
		public bool TakeOneSynthetics() { return TakeOne(ref Synthetics); }
		public bool TakeOneMetals() { return TakeOne(ref Metals); }

		/// <summary>
		/// Passed by reference to UpdateRegistrationWithParent each frame, so its value carries
		/// over between frames.
		/// </summary>
		private Ship lastShip;

		/// <summary>
		/// Per-resource leak timers, advanced only while that resource is leaking.
		/// </summary>
		private float fuelLeakTimer;
		private float organicsLeakTimer;
		private float explosivesLeakTimer;
		private float exoticsLeakTimer;
		private float syntheticsLeakTimer;
		private float metalsLeakTimer;

		private static void DoVisualizer(SpriteRenderer visualizer, float resource, float maxResource)
		{
			if (visualizer != null)
			{
				// A zero capacity shows a full bar instead of dividing by zero.
				var fillAmount = Mathf.Approximately(maxResource, 0) ? 1 : (resource / maxResource);
				visualizer.transform.VisualizeByScalingX(fillAmount);
			}
		}

		void OnEnable()
		{
			this.RegisterWithParent<Ship, ICanLeakResource>(false);
		}

		void OnDisable()
		{
			this.UnRegisterWithParent<Ship, ICanLeakResource>(false);
		}

		private void Start()
		{
			Module.ResetUnpackedGroupRotation();
		}

		void Update()
		{
			this.UpdateRegistrationWithParent<Ship, ICanLeakResource>(ref lastShip);

			var myModule = Module;
			// Packed modules skip the fill bars, the rotation reset and leaking.
			if (myModule.IsPacked) return;

			DoVisualizer(fuelVisualizer, Fuel, MaxFuel);
			DoVisualizer(organicsVisualizer, Organics, MaxOrganics);
			DoVisualizer(explosivesVisualizer, Explosives, MaxExplosives);
			DoVisualizer(exoticsVisualizer, Exotics, MaxExotics);
			DoVisualizer(syntheticsVisualizer, Synthetics, MaxSynthetics);
			DoVisualizer(metalsVisualizer, Metals, MaxMetals);

			myModule.ResetUnpackedGroupRotation();

			var owner = myModule.Ownership.GetOwner();
			var pd = PerFrameCache.FindPlayerData(owner);
			var wr = WorldRules.Instance;

			// Leaks need both the world rules instance and the owner's player data, since units
			// leave through the owner's pool.
			if (wr != null && pd != null)
			{
				if (FuelIsLeaking)
				{
					wr.fuelLeak.DoLeak(pd.Fuel, this, ref fuelLeakTimer);
				}
				if (OrganicsIsLeaking)
				{
					wr.organicsLeak.DoLeak(pd.Organics, this, ref organicsLeakTimer);
				}
				if (ExplosivesIsLeaking)
				{
					wr.explosivesLeak.DoLeak(pd.Explosives, this, ref explosivesLeakTimer);
				}
				if (ExoticsIsLeaking)
				{
					wr.exoticsLeak.DoLeak(pd.Exotics, this, ref exoticsLeakTimer);
				}
				if (SyntheticsIsLeaking)
				{
					wr.syntheticsLeak.DoLeak(pd.Synthetics, this, ref syntheticsLeakTimer);
				}
				if (MetalsIsLeaking)
				{
					wr.metalsLeak.DoLeak(pd.Metals, this, ref metalsLeakTimer);
				}
			}
		}

		/// <summary>
		/// Gathers matching containers from this frame's module cache. A positive delta adds units
		/// and a negative one takes them. Returns what is left: positive means units not placed,
		/// negative means units not taken.
		/// </summary>
		public static int GiveOrTake(Predicate<ShipModule> match, int delta, Func<ContainerModule, bool> addOne,
			Func<ContainerModule, bool> takeOne)
		{
			if (delta == 0) return 0;
			var containers = new List<ContainerModule>();
			foreach (var module in PerFrameCache.CachedModules)
			{
				if (match(module))
				{
					containers.Add(module.Container);
				}
			}
			return GiveOrTake(containers, delta, addOne, takeOne);
		}

		/// <summary>
		/// Works in rounds, moving one unit per container per shuffled pass, so changes spread
		/// evenly. Example: giving 3 units to containers with 1 and 10 free puts one in each on the
		/// first pass and the last in the larger one on the second. A round with no progress ends
		/// the loop.
		/// </summary>
		private static int GiveOrTake(List<ContainerModule> containers, int delta, Func<ContainerModule, bool> addOne, Func<ContainerModule, bool> takeOne)
		{
			while (delta > 0)
			{
				int oldDelta = delta;
				containers.Shuffle();
				foreach (var cm in containers)
				{
					if (cm != null && addOne(cm))
					{
						delta--;
					}
					if (delta == 0) break;
				}
				if (oldDelta == delta)
				{
					break;
				}
			}

			while (delta < 0)
			{
				int oldDelta = delta;
				containers.Shuffle();
				foreach (var cm in containers)
				{
					if (cm != null && takeOne(cm))
					{
						delta++;
					}
					if (delta == 0) break;
				}
				if (oldDelta == delta)
				{
					break;
				}
			}
			return delta;
		}

		/// <summary>
		/// Reads every matching module's container through the given delegate, for example amounts
		/// or capacities.
		/// </summary>
		public static int Sum(Predicate<ShipModule> match, Func<ContainerModule, int> get)
		{
			int result = 0;
			foreach (var module in PerFrameCache.CachedModules)
			{
				if (match(module))
				{
					result += get(module.Container);
				}
			}
			return result;
		}

		/// <summary>
		/// Saves only the amounts; capacities and leak timers are not saved. The keys must match
		/// the ones Load reads.
		/// </summary>
		public void Save(ES2Writer w)
		{
			w.Write(Fuel, "ContainerModule.fuel");
			w.Write(Organics, "ContainerModule.organics");
			w.Write(Explosives, "ContainerModule.explosives");
			w.Write(Exotics, "ContainerModule.exotics");
			w.Write(Synthetics, "ContainerModule.synthetics");
			w.Write(Metals, "ContainerModule.metals");
		}

		public void Load(ES2Reader r)
		{
			Fuel = r.Read<int>("ContainerModule.fuel");
			Organics = r.Read<int>("ContainerModule.organics");
			Explosives = r.Read<int>("ContainerModule.explosives");
			Exotics = r.Read<int>("ContainerModule.exotics");
			Synthetics = r.Read<int>("ContainerModule.synthetics");
			Metals = r.Read<int>("ContainerModule.metals");
		}

		public void Link() {  }
	}

	/// <summary>
	/// Each frame, copies the chosen transform parts from a source object while it is active in the
	/// hierarchy.
	/// </summary>
	public class CopyPosRotScale : MonoBehaviour
	{
		public GameObject source;
		public bool localPosition;
		public bool position;
		public bool localRotation;
		public bool rotation;
		public bool localScale;

		Transform t;

		void Update()
		{
			if (t == null) t = transform;

			// smart comparison to check if is alive
			Transform st = null;
			// An inactive source is treated the same as a missing one, so nothing is copied.
			if (source != null && source.activeInHierarchy)
			{
				st = source.transform;
			}

			if (st == null) return;

			if (localPosition) t.localPosition = st.localPosition;
			// When both position flags are set, the world position is written second and wins. The
			// same holds for rotation.
			if (position) t.position = st.position;
			if (localRotation) t.localRotation = st.localRotation;
			if (rotation) t.rotation = st.rotation;
			if (localScale) t.localScale = st.localScale;
		}
	}
}
