/*
 * Holds the text fields of a sector summary. Its close button, listened to only while the panel is
 * enabled, destroys the whole panel object; Fsm returns a cached PlayMakerFSM from the same
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	public class SectorSummaryPanelUI : MonoBehaviourExtended
	{
		public PlayMakerFSM Fsm
		{
			get
			{
				return base.GetCachedComponent<PlayMakerFSM>(true, false);
			}
		}

		private void OnEnable()
		{
			this.close.onClick.AddListener(new UnityAction(this.Close));
		}

		private void OnDisable()
		{
			this.close.onClick.RemoveListener(new UnityAction(this.Close));
		}

		private void Close()
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}

		public Text sectorName;

		public Text battlesSurvived;

		public Text shipsDestroyed;

		public Text modulesFound;

		public Text planetsVisited;

		public Text fateEarned;

		public Text perksFound;

		public Button close;
	}
}
