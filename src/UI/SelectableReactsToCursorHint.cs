/*
 * Makes a selectable react as if hovered whenever the global PlayMaker string "g cursor hint"
 * equals its cursorHint. Each frame it compares the two and, only on a change, sends a
 * pointer-enter or pointer-exit event with null data to its own object. The showing flag remembers
 * the last event sent, and an empty cursorHint disables the behaviour.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	[ExecuteInEditMode]
	public class SelectableReactsToCursorHint : MonoBehaviourExtended
	{
		private Selectable Selectable
		{
			get
			{
				return base.GetCachedComponent<Selectable>(true, false);
			}
		}

		private void Start()
		{
			this.cursorHintVar = FsmVariables.GlobalVariables.FindFsmString("g cursor hint");
			this.showing = false;
			this.DoIt();
		}

		private void Update()
		{
			this.DoIt();
		}

		private void DoIt()
		{
			if (this.cursorHintVar == null || string.IsNullOrEmpty(this.cursorHint))
			{
				return;
			}
			bool matches = this.cursorHintVar.Value == this.cursorHint;
			if (this.showing != matches)
			{
				if (matches)
				{
					ExecuteEvents.Execute<IPointerEnterHandler>(base.gameObject, null, (IPointerEnterHandler x, BaseEventData y) => x.OnPointerEnter(null));
				}
				else
				{
					ExecuteEvents.Execute<IPointerExitHandler>(base.gameObject, null, (IPointerExitHandler x, BaseEventData y) => x.OnPointerExit(null));
				}
				this.showing = matches;
			}
		}

		public string cursorHint;

		private const string PLAYMAKER_CURSOR_HINT_VAR_NAME = "g cursor hint";

		private FsmString cursorHintVar;

		private bool showing;
	}
}
