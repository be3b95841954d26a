/*
 * Opens, closes or toggles one of several UI panels from a PlayMaker state, on entering the state,
 * on leaving it, or both. Do maps the Window value to that panel's static Open and Close methods
 * and treats the panel as open when its Instance is not null. DoAction then picks the call from
 * the Action value.
 */
using System;
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("POI")]
	[Tooltip("Opens, closes or toggles windows")]
	public class WindowAction : FsmStateAction
	{
		public override void OnEnter()
		{
			// When onEnter is off, the action does not finish here, so it stays active until the
			// state exits.
			if (this.onEnter)
			{
				WindowAction.Do((WindowAction.Window)this.window.Value, (WindowAction.Action)this.action.Value);
				base.Finish();
			}
		}

		public override void OnExit()
		{
			if (this.onExit)
			{
				WindowAction.Do((WindowAction.Window)this.window.Value, (WindowAction.Action)this.action.Value);
			}
		}

		public static void Do(WindowAction.Window window, WindowAction.Action action)
		{
			// None, and any value not listed, falls to the default case and does nothing.
			switch (window)
			{
			case WindowAction.Window.Menu:
				WindowAction.DoAction(action, new System.Action(MenuPanel.Open), new System.Action(MenuPanel.Close), MenuPanel.Instance != null);
				return;
			case WindowAction.Window.Stats:
				WindowAction.DoAction(action, new System.Action(PlayerStatsUI.Open), new System.Action(PlayerStatsUI.Close), PlayerStatsUI.Instance != null);
				return;
			case WindowAction.Window.Cargo:
				WindowAction.DoAction(action, delegate()
				{
					StoragePanel.Open();
				}, new System.Action(StoragePanel.Close), StoragePanel.Instance != null);
				return;
			case WindowAction.Window.QuickSelect:
				WindowAction.DoAction(action, new System.Action(QuickSelectPanel.Open), new System.Action(QuickSelectPanel.Close), QuickSelectPanel.Instance != null);
				return;
			case WindowAction.Window.Warp:
				WindowAction.DoAction(action, new System.Action(SectorMapPanelUI.Open), new System.Action(SectorMapPanelUI.Close), SectorMapPanelUI.Instance != null);
				return;
			default:
				return;
			}
		}

		private static void DoAction(WindowAction.Action action, System.Action open, System.Action close, bool isOpen)
		{
			switch (action)
			{
			case WindowAction.Action.Open:
				open();
				return;
			case WindowAction.Action.Close:
				close();
				return;
			// Toggle closes a panel whose Instance exists and opens it otherwise.
			case WindowAction.Action.Toggle:
				if (isOpen)
				{
					close();
					return;
				}
				open();
				return;
			default:
				return;
			}
		}

		public bool onEnter = true;

		[ObjectType(typeof(WindowAction.Action))]
		public FsmEnum action;

		[ObjectType(typeof(WindowAction.Window))]
		public FsmEnum window;

		public bool onExit;

		/// <summary>
		/// Action starts at 1, so an FsmEnum value of 0 matches no case and does nothing.
		/// </summary>
		public enum Action
		{
			Open = 1,
			Close,
			Toggle
		}

		public enum Window
		{
			None,
			Menu,
			Stats = 3,
			Cargo,
			QuickSelect,
			Warp
		}
	}
}
