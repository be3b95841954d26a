/*
 * Open and Close send PlayMaker events to the PlayerPanel's FSM and do nothing when no PlayerPanel
 * exists; Instance tracks the currently enabled sector map panel.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
	public class SectorMapPanelUI : MonoBehaviour
	{
		public static SectorMapPanelUI Instance { get; private set; }

		public static void Open()
		{
			PlayerPanel instance = PlayerPanel.Instance;
			if (instance != null)
			{
				instance.Fsm.SendEvent("WARP open");
			}
		}

		public static void Close()
		{
			PlayerPanel instance = PlayerPanel.Instance;
			if (instance != null)
			{
				instance.Fsm.SendEvent("WARP close");
			}
		}

		private void OnEnable()
		{
			SectorMapPanelUI.Instance = this;
		}

		private void OnDisable()
		{
			SectorMapPanelUI.Instance = null;
		}
	}
}
