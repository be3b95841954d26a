/*
 * Keeps a running set of 2D colliders inside a screen rectangle and notifies each one through
 * IAboutToBeSelectedHandlers as it enters or leaves the set. Each frame DoIt queries the
 * rectangle, marks newcomers and unmarks those no longer found. On exit every remaining collider
 * is unmarked and the set is dropped.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ManageAboutToSelect : FsmStateAction
	{
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray selection;

		public FsmVector2 startScreenPos;
		public FsmVector2 endScreenPos;
		private List<Collider2D> aboutToBeSelected;
		
		[UIHint(UIHint.Layer)]
		public FsmInt[] layerMask;
		
		/// <summary>
		/// Always true and never changed, so the action never finishes by itself and keeps running
		/// OnUpdate until the state exits.
		/// </summary>
		private bool everyFrame = true;
		
		public ManageAboutToSelect()
		{
		}

		public override void OnEnter()
		{
			aboutToBeSelected = new List<Collider2D>();
			DoIt();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoIt();
		}

		public override void OnExit()
		{
			foreach (var c in aboutToBeSelected)
			{
				if (c != null)
				{
					ExecuteEvents.Execute<IAboutToBeSelectedHandlers>(c.gameObject, null,
						(x, y) => x.OnUnmarkAboutToBeSelected());
				}
			}
			aboutToBeSelected = null;
		}

		private void DoIt()
		{
			List<Collider2D> cs = AddToSelection.GetCollider2DsByScreenRect(startScreenPos.Value, endScreenPos.Value, layerMask);
			
			for (int i = 0; i < cs.Count; i++)
			{
				var c = cs[i];
				if (!aboutToBeSelected.Contains(c))
				{
					aboutToBeSelected.Add(c);
					ExecuteEvents.Execute<IAboutToBeSelectedHandlers>(c.gameObject, null,
						(x, y) => x.OnMarkAboutToBeSelected());
				}
			}

			// i steps back after RemoveAt so the element that slides into index i is checked too.
			for (int i = 0; i < aboutToBeSelected.Count; i++)
			{
				var c = aboutToBeSelected[i];
				// A collider destroyed since it was marked compares equal to null in Unity, so it
				// is skipped here and stays in the list until exit, where the null check skips it
				// again.
				if (c != null && !cs.Exists(element => element == c))
				{
					aboutToBeSelected.RemoveAt(i--);
					ExecuteEvents.Execute<IAboutToBeSelectedHandlers>(c.gameObject, null,
						(x, y) => x.OnUnmarkAboutToBeSelected());
				}
			}
		}
	}
}
