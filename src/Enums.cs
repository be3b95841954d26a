/*
 * Holds enums and interface contracts shared across the game: fade timing, named layer numbers,
 * and small interfaces for localization, power, per-distance resources, crew skills, shop items,
 * crew operation and repair, point defense and other gameplay hooks. Several interfaces extend
 * Unity's IEventSystemHandler so ExecuteEvents can deliver their calls to components on a
 * GameObject. Interfaces that redeclare gameObject or transform are met automatically by any
 * Component subclass.
 */
using UnityEngine;

public enum FadeInOutStatus{
	In, Out, InOut, In_OutAfterCollision, InAfterCollision, OutAfterCollision, InOutAfterCollision
}

namespace SOLRETOR{
	/// <summary>
	/// Values are explicit, so casting gives the stored layer number; they stay between 0 and 31,
	/// so 1 &lt;&lt; value fits an int layer mask, and the ints 3, 6 and 7 map to no member.
	/// </summary>
	public enum SolretorLayer {
		Default = 0,
		TransparentFX = 1,
		IgnoreRaycast = 2,
		Water = 4,
		UI = 5,
		UIOverPopupCamera = 8,
		ShipDamage = 9,
		Ship = 10,
		Shield = 11,
		Beam = 12,
		Kinetic = 13,
		InternalViewQsUI = 14,
		Fire = 15,
		Ground = 16,
		InternalViewWorldUI = 17,
		POI = 18,
		Clouds = 19,
		Door = 20,
		Minimap = 21,
		SectorView = 22,
		StarmapView = 23,
		InternalView = 24,
		Crew = 25,
		Module = 26,
		Fighter = 27,
		ModuleSlot = 28,
		Navigation = 29,
		Asteroids = 30,
		Star = 31,
	}

	public interface IHasDisplayNameLocalized{
		string DisplayNameLocalized { get; }
	}

	public interface IHasDontLocalizeHint{
		bool DontLocalizeHint { get; }
	}

	public interface IHasEvasion{
		float Evasion { get; }
	}

	public interface IHasSavegamePrefabId{
		int SavegamePrefabId { get; }
	}

	/// <summary>
	/// Deriving from IEventSystemHandler lets ExecuteEvents.Execute find these handlers on a target
	/// object and call the paired methods.
	/// </summary>
	public interface IAboutToBeSelectedHandlers : UnityEngine.EventSystems.IEventSystemHandler
	{
		void OnMarkAboutToBeSelected();
		void OnUnmarkAboutToBeSelected();
	}

	public interface IHoverMessageHandlers : UnityEngine.EventSystems.IEventSystemHandler
	{
		void OnHoverEnter();
		void OnHoverExit();
	}

	public interface IHoverUncheckedMessageHandlers : UnityEngine.EventSystems.IEventSystemHandler
	{
		void OnHoverUncheckedEnter();
		void OnHoverUncheckedExit();
	}

	public interface IFireDamageReceiver : UnityEngine.EventSystems.IEventSystemHandler
	{
		void ApplyFireDamage(float intensity, Vector2 pos);
	}
	
	public interface IDoAfterShipSpawn
	{
		bool DoAfterShipSpawn(Ship ship);
	}

	public interface ICanLeakResource
	{
		bool FuelIsLeaking { get; }

		bool OrganicsIsLeaking { get; }

		bool ExplosivesIsLeaking { get; }

		bool ExoticsIsLeaking { get; }

		bool SyntheticsIsLeaking { get; }

		bool MetalsIsLeaking { get; }

		bool SomethingIsLeaking { get; }

	}


	/// <summary>
	/// Power is counted in whole int units, and GiveOnePower takes no amount, so a supplier grants
	/// power through repeated calls.
	/// </summary>
	public interface IPowerConsumer
	{
		void ResetPower ();

		void GiveOnePower ();

		int PowerGiven{ get; }

		int PowerConsumed { get; }

		int PowerPriority{ get; }

		bool RequestsPower{ get; }

		bool IsPowered { get; set; }

		string DisplayNameLocalized { get; }

		Vector2 Position { get; }
	}

	/// <summary>
	/// RequestOnePower returns a bool, letting a caller keep drawing units until a provider answers
	/// false.
	/// </summary>
	public interface IPowerProvider
	{
		void ResetPower ();

		bool RequestOnePower ();

		int PowerProduced{ get; }

		bool ProvidesPower { get; }

		int PowerCapacity{ get; }

		string DisplayNameLocalized { get; }

		Vector2 Position { get; }
	}

	public interface IResourcesPerDistance{
		ResourceValueGroup ConsumedPerDistance{get;}

		ResourceValueGroup ProducedPerDistance{ get;}

		bool IsConsumingPerDistance{ get;}

		bool IsProducingPerDistance{ get;}

		void AddDistanceTravelled (float delta);

		string DisplayNameLocalized { get; }

	}
		
	public interface ISkillEffects{
		Crewmember.Skill SkillType{get;}
		string GetCrewHoverLocalized(Crewmember c);
		bool RoleUsesThisSkill(Crewmember.Role r);
	}

	public interface IHasModule{
		ShipModule Module{ get; }
	}

	public interface IHasStatusString{
		string GetStatusStringLocalized ();
	}

	public interface IBuyable{
		MultipartAvatar Avatar { get; }

		string DisplayNameLocalized { get; }

		int CostCredits { get; }

		int PositionInShop { get; }

		void BuyableAssignToStore (Shop shop);

		void BuyableAssignToShip (Ship ship);

		GameObject gameObject { get; }//same as Component.gameObject
	}

	public interface IOperatable{
		bool IsCrewOperatable(Crewmember crew);
		bool IsOperatableNow { get; }

		bool IsWorking { get; }

		CrewAssignmentSpot[] OperatorSpots { get; }

		GameObject gameObject { get; }//same as Component.gameObject
	}

	/// <summary>
	/// Repair takes a point count and returns a bool; OnePointRepairProgress is settable so a
	/// caller can carry partial progress toward the next point, timed per crewmember by
	/// RepairTimePerPoint.
	/// </summary>
	public interface IRepairable{
		bool IsCrewRepairable { get; }

		bool NeedsRepairs { get; }
		bool IsRepairableNow { get; }

		CrewAssignmentSpot[] RepairSpots{ get; }

		bool AllRepairSpotsFull { get; }

		bool Repair (int points);

		float RepairTimePerPoint (Crewmember crew);

		ResourceValueGroup RepairCostPerPoint {get;}

		float OnePointRepairProgress{ get; set;}

		GameObject gameObject { get; }//same as Component.gameObject
	}

	/// <summary>
	/// Lowercase transform matches Component.transform, so a MonoBehaviour implementer needs no
	/// extra member; GetPointDefPriority takes the point defense position so priority can depend on
	/// it.
	/// </summary>
	public interface IPointDefTarget{
		bool PointDefCanSeeThis { get; }
		float GetPointDefPriority (Vector2 pdPosition);
		Ownership.Owner Owner { get; }
		Transform transform{ get; }
		void TakeDamage (int amount);
		bool IsDead { get; }

		string DisplayNameLocalized { get; }
	}


}
