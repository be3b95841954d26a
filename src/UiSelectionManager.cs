/*
 * Holds the PlayMaker FSM on this object and reports whether its active state name contains "Wait
 * movemodule target". Instance points at the enabled component.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class UiSelectionManager : MonoBehaviour
	{
		public static UiSelectionManager Instance {get; private set;}

		PlayMakerFSM fsm;

		public bool WaitMovemoduleTarget {get{return fsm.ActiveStateName.Contains("Wait movemodule target");}}

		void OnEnable()
		{
			fsm = GetComponent<PlayMakerFSM>();
			Instance = this;
		}

		void OnDisable()
		{
			Instance = null;
		}
	}
}
