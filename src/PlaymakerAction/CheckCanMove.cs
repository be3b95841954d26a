/*
 * Decides whether an owner's flagship may move on the starmap, and reports it as a stored bool
 * plus one of two events, once or every frame. The public static Check joins the conditions with
 * short-circuit &&, so evaluation stops at the first one that fails, and other code can call it
 * directly.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;
	using System;

	[ActionCategory("SOLRETOR")]
	[Tooltip("Check if ship can move in starmap")]
	public class CheckCanMove : FsmStateAction
	{
		[RequiredField]
		[ObjectType(typeof(Ownership.Owner))]
		public FsmEnum owner; // Me is most likely needed here
		[UIHint(UIHint.Variable)]
		public FsmBool storeCanMove;
		public FsmEvent canMove;
		public FsmEvent cantMove;
		public bool everyFrame;

		public override void OnEnter()
		{
			DoIt();
			if (!everyFrame) Finish();
		}

		public override void OnUpdate()
		{
			DoIt();
		}
		
		void DoIt()
		{
			var pd = PerFrameCache.FindPlayerData((Ownership.Owner)owner.Value);
			// Missing player data passes null, which makes Check return false.
			bool res = Check(pd == null ? null : pd.Flagship);
			storeCanMove.Value = res;
			Fsm.Event(res ? canMove : cantMove);
		}
		
		public static bool Check(Ship ship, bool ignoreView = false)
		{
			// When ignoreView is true, the starmap-open and sector-UI checks are skipped; the
			// ship, POI lock, engine and surplus checks apply in every case.
			return ship != null &&
				NotLockedToPoi() &&
				(ignoreView || (!ignoreView && StarmapOpen())) &&
				(ignoreView || (!ignoreView && SectorUiNotOpen())) &&
				EngineOk(ship) &&
				NoSurplusResources(ship.Ownership.GetOwner());
		}

		public static bool NotLockedToPoi()
		{
			return POI.Current == null;
		}

		public static bool StarmapOpen()
		{
			return StarmapCamera.Instance != null;
		}

		public static bool SectorUiNotOpen()
		{
			return SOLRETOR.UI.SectorMapPanelUI.Instance == null;
		}

		static bool EngineOk(Ship ship)
		{
			if (ship == null) return false;
			// At least one non-null module must be an engine that is turned on and working. A ship
			// with no modules fails.
			bool res = ship.Modules.Exists(m => {
				return m != null && m.type == ShipModule.Type.Engine && m.TurnedOnAndIsWorking;
			});
			return res;
		}

		static bool NoSurplusResources(Ownership.Owner o)
		{
			var pd = PerFrameCache.FindPlayerData(o);
			// Missing player data counts as having no surplus, so it does not block movement.
			return pd == null || !pd.HasResourceSurplus;
		}
	}
}
