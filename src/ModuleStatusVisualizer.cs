/*
 * Turns a set of ticked status conditions into the visibility of a GameObject and the enabled
 * state of a Behaviour. The conditions are checked against the nearest parent ShipModule once in
 * Start and then in every LateUpdate. Each flag pairs with one module property, for example broken
 * with HasFullHealth and notPowered with IsPowered. The flags are combined in the way chosen by
 * visualizeIf.
 */
namespace SOLRETOR {
using UnityEngine;
using System;

public class ModuleStatusVisualizer : MonoBehaviourExtended {
	public Transform rootToRotate;
	[Tooltip("This will be activated when the status is true. Note that for example when the module doesn't need power NoPower status will never be")]
	public GameObject visulizingGO;
	public Behaviour visualizingBeh;
	public VisualizeIf visualizeIf;
	[Header("Conditions")]
	public bool broken;
	[Tooltip("There's not enough power, but power is needed NOW")]
	public bool notEnoughPower;
	public bool notEnoughAmmo;
	[Tooltip("In case it's operational, but there are no operators there")]
	public bool notEnoughOperators;
	public bool notAllOperatorsPresent;
	[Tooltip("In case it's broken, but there are no repairers there")]
	public bool notEnoughRepairers;
	[Tooltip("There's not enough power, but power is NOT needed (maybe there's no crew)")]
	public bool notPowered;

	ShipModule Module { get { return GetCachedComponentInParent<ShipModule>(true); } }

	/// <summary>
	/// The "True" modes look for the faulty state of each ticked flag, and the "False" modes look
	/// for its healthy state. An unticked flag is ignored in every mode.
	/// </summary>
	public enum VisualizeIf { AllConditionsTrue, AllConditionsFalse, AnyConditionTrue, AnyConditionFalse }
	void Start () {
		UpdateData();
	}

	void LateUpdate () {
		UpdateData();
	}

	void UpdateData() {
		var module = Module;
		// With no ShipModule found in the parents, nothing is updated, including the rotation
		// reset.
		if(module==null) {
			return;
		}
		// Resetting to identity every frame keeps this root aligned with the world however the
		// ship turns.
		if(rootToRotate!=null)
			rootToRotate.rotation = Quaternion.identity;
		bool active = false;
		switch (visualizeIf) {
			case VisualizeIf.AllConditionsTrue:
				// Each unticked flag yields true, so with no flags ticked the visual is shown.
				// With broken and notPowered ticked, a damaged but powered module gives false.
				active =
					(!broken || broken && !module.HasFullHealth) &&
					(!notEnoughPower || notEnoughPower && !module.EnoughPower) &&
					(!notEnoughAmmo || notEnoughAmmo && !module.EnoughResources) &&
					(!notEnoughOperators || notEnoughOperators && !module.EnoughOps) &&
					(!notAllOperatorsPresent || notAllOperatorsPresent && !module.AllOpsPresent) &&
					(!notEnoughRepairers || notEnoughRepairers && !module.EnoughRepairers) &&
					(!notPowered || notPowered && !module.IsPowered);
				break;
			case VisualizeIf.AllConditionsFalse:
				// This is the mirror of the case above. Every ticked flag must see the healthy
				// state, and with no flags ticked the result is still true.
				active =
					(!broken || broken && module.HasFullHealth) &&
					(!notEnoughPower || notEnoughPower && module.EnoughPower) &&
					(!notEnoughAmmo || notEnoughAmmo && module.EnoughResources) &&
					(!notEnoughOperators || notEnoughOperators && module.EnoughOps) &&
					(!notAllOperatorsPresent || notAllOperatorsPresent && module.AllOpsPresent) &&
					(!notEnoughRepairers || notEnoughRepairers && module.EnoughRepairers) &&
					(!notPowered || notPowered && module.IsPowered);
				break;
			case VisualizeIf.AnyConditionFalse:
				// This starts false, so with no flags ticked the visual stays hidden. Any ticked
				// flag whose module state is healthy turns it on.
				active = false;
				if(broken && module.HasFullHealth) active = true;
				if(notEnoughPower && module.EnoughPower) active = true;
				if(notEnoughAmmo && module.EnoughResources) active = true;
				if(notEnoughOperators && module.EnoughOps) active = true;
				if(notAllOperatorsPresent && module.AllOpsPresent) active = true;
				if(notEnoughRepairers && module.EnoughRepairers) active = true;
				if(notPowered && module.IsPowered) active = true;
				break;
			case VisualizeIf.AnyConditionTrue:
				// Each ticked condition is checked alone; the first one that holds is enough.
				active = false;
				if(broken && !module.HasFullHealth) active = true;
				if(notEnoughPower && !module.EnoughPower) active = true;
				if(notEnoughAmmo && !module.EnoughResources) active = true;
				if(notEnoughOperators && !module.EnoughOps) active = true;
				if(notAllOperatorsPresent && !module.AllOpsPresent) active = true;
				if(notEnoughRepairers && !module.EnoughRepairers) active = true;
				if(notPowered && !module.IsPowered) active = true;
				break;
			// This is reached only by a value outside the four named members, such as an int cast
			// to the enum.
			default:
				throw new NotImplementedException("VisualizeIf="+visualizeIf+" not implemented");
		}

		// The current state is compared first, so SetActive runs only when the outcome changes,
		// not on every LateUpdate.
		if(visulizingGO!=null && visulizingGO.activeSelf!=active) {
			visulizingGO.SetActive(active);
		}
		if(visualizingBeh!=null && visualizingBeh.enabled!=active) {
			visualizingBeh.enabled = active;
		}
	}
}
}
