using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	/// Simplest ai for ship: attack X's module with ALL weapons
	[ActionCategory("SOLRETOR"), Tooltip("...")]
	public class ShipAttackOneModuleAI : FsmStateAction
	{
		[CheckForComponent(typeof(Ship))]
		public FsmOwnerDefault gameObject;

		[ObjectType(typeof(ShipModule.Type))]
		public FsmEnum firstPriority;

		public FsmBool lastPriorityIsAny;

		public FsmBool lastPriorityIsShip;

		/// <summary>  If 0 then all weapons get the command and shoot at the same time </summary>
		[Tooltip("If 0 then all weapons get the command and shoot at the same time")]
		public FsmFloat delayBetweenCommands;

		List<ShipModule> sourceModules;
		GameObject target;
		float timer;

		/// <summary>
		/// Fills sourceModules through ref, and OnUpdate then uses it up one entry at a time.
		/// </summary>
		public override void OnEnter()
		{
			timer = 0;

			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			// If the owner has no Ship component, null is passed and ChooseTarget returns null, so
			// no weapon attacks.
			target = ChooseTarget (go.GetComponent<Ship> (), (ShipModule.Type)firstPriority.Value, lastPriorityIsAny.Value, lastPriorityIsShip.Value, ref sourceModules);

			if (target != null && delayBetweenCommands.Value <= 0) {
				// all weapons shoot at the same time
				foreach (ShipModule module in sourceModules) {
					module.Attack (target);
				}
			}

			// Finishes even when no target was found, but only in the no-delay mode.
			if (delayBetweenCommands.Value <= 0) {
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			// Finishes once every weapon has been commanded or the target is destroyed.
			if (sourceModules == null || sourceModules.Count <= 0 || target == null) {
				Finish ();
				return;
			}

			// The first weapon fires on the first update and each later one after
			// delayBetweenCommands seconds; with 0.5 and 3 weapons the last command comes about 1
			// second in.
			if (timer <= 0) {
				sourceModules [0].Attack (target);
				sourceModules.RemoveAt (0);
				timer = delayBetweenCommands.Value;
			}

			timer -= Time.deltaTime;
		}

		/// <summary>
		/// Chooses the target module of an enemy
		/// </summary>
		/// <returns>The target.</returns>
		/// <param name="chooserShip">Ship that is going to choose a target module. This method finds all the weapons of the ship to determine an enemy.</param>
		/// <param name="firstPriority">First priority.</param>
		/// <param name="lastPriorityIsAny">If set to <c>true</c> then last priority is any module, randomly selected.</param>
		/// <param name="sourceModules">Source modules.</param>
		public static GameObject ChooseTarget(Ship chooserShip, ShipModule.Type firstPriority, bool lastPriorityIsAny, bool lastPriorityIsShip, ref List<ShipModule> sourceModules)
		{
			if (chooserShip == null) {
				return null;
			}
			Ownership ownship = chooserShip.Ownership;
			Ownership.Owner player = ownship.GetOwner ();
			Ownership.Owner enemy = Ownership.GetOpposite (player);
			Transform shipTransform = chooserShip.transform;
			// Only unpacked weapons under the chooser's transform that have the chooser's owner
			// are used.
			sourceModules = PerFrameCache.FindModules (m => m != null && m.type == ShipModule.Type.Weapon && m.transform.IsChildOf (shipTransform) && m.Ownership.GetOwner () == player && !m.IsPacked);
			List<ShipModule> enemyModules = PerFrameCache.FindModules (m => m != null && m.Ownership.GetOwner () == enemy && !m.IsPacked);
			// With no own weapons or no enemy modules it returns null, even when
			// lastPriorityIsShip would find an enemy ship.
			if (sourceModules.Count <= 0 || enemyModules.Count <= 0) {
				return null;
			}
			GameObject target = null;
			// first priority
			ShipModule module = enemyModules.RandomElement (m => m != null && !m.IsPacked && (m.type == firstPriority || (m.type == ShipModule.Type.Decoy && m.Decoy.forModuleType == firstPriority))); 
			if (module != null) {
				target = module.gameObject;
			}
			// last priority
			if (target == null && lastPriorityIsAny) {
				if (enemyModules.Count > 0) {
					module = enemyModules.RandomElement (); 
					if (module != null) {
						target = module.gameObject;
					}
				}
			}
			if (target == null && lastPriorityIsShip) {
				List<Ship> enemyShips = PerFrameCache.FindShips (enemy);
				if (enemyShips.Count > 0) {
					Ship targetShip = enemyShips.RandomElement (s => s != null);
					if (targetShip != null) {
						target = targetShip.gameObject;
					}
				}
			}
			return target;
		}
	}
}
