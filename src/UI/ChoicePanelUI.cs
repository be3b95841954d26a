/*
 * Instance holds the last enabled choice panel and is cleared when any panel disables.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
	public class ChoicePanelUI : MonoBehaviour
	{
		public static ChoicePanelUI Instance { get; private set; }

		private void OnEnable()
		{
			ChoicePanelUI.Instance = this;
		}

		private void OnDisable()
		{
			ChoicePanelUI.Instance = null;
		}
	}
}
