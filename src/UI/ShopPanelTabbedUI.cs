/*
 * Publishes the enabled shop panel as the static Instance and clears it on disable.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
	public class ShopPanelTabbedUI : MonoBehaviour
	{
		public static ShopPanelTabbedUI Instance { get; private set; }

		private void OnEnable()
		{
			ShopPanelTabbedUI.Instance = this;
		}

		private void OnDisable()
		{
			ShopPanelTabbedUI.Instance = null;
		}
	}
}
