/*
 * Publishes the enabled panel as the static Instance and clears it again on disable.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
	public class ResultPanelUI : MonoBehaviour
	{
		public static ResultPanelUI Instance { get; private set; }

		private void OnEnable()
		{
			ResultPanelUI.Instance = this;
		}

		private void OnDisable()
		{
			ResultPanelUI.Instance = null;
		}
	}
}
