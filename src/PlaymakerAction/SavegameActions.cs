/*
 * Saves or loads the single game slot in two phases. OnEnter prepares by spawning the save or load
 * indicator and, for a load, disabling the cameras it finds. The next OnUpdate does the work once
 * and finishes. An exception from that work is logged, passed to whichever indicator exists and
 * turned into didntDo instead of propagating. A load ends with done or donePartially, depending on
 * whether exceptions were collected, and OnExit re-enables the cameras.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Saves or Loads game. Inidicator about what's happening is spawned from UISkin")]
	public class SavegameActions : FsmStateAction
	{
		public enum Action
		{
			None,
			LoadGame,
			SaveGame
		}

		/// <summary>
		/// Save and Load both use this one file name, so there is a single slot.
		/// </summary>
		private static string savefileName = "slot1.es2";

		[ObjectType(typeof(Action))]
		public FsmEnum action;

		public FsmEvent done;

		public FsmEvent donePartially;

		public FsmEvent didntDo;

		/// <summary>
		/// Exceptions collected when loading finishes; a non-empty list makes the load count as
		/// partial.
		/// </summary>
		private List<Exception> exceptionsDuringLoad;

		private SaveGameIndicator sgi;

		private LoadGameIndicator lgi;

		/// <summary>
		/// Cameras disabled by PrepareLoad, kept so OnExit can enable them again.
		/// </summary>
		private Camera[] allCameras;

		public override void OnEnter()
		{
			// Cleared so a failure in this run never notifies an indicator left over from a
			// previous run.
			sgi = null;
			lgi = null;
			switch ((Action)action.Value)
			{
			case Action.SaveGame:
				PrepareSave();
				break;
			case Action.LoadGame:
				PrepareLoad();
				break;
			default:
				Finish();
				break;
			}
		}

		public override void OnExit()
		{
			// Only a load has cameras to restore and loading to finish.
			if ((Action)action.Value != Action.LoadGame)
			{
				return;
			}
			if (allCameras != null)
			{
				foreach (Camera camera in allCameras)
				{
					if (camera != null)
					{
						camera.enabled = true;
					}
				}
			}
			// Exceptions gathered here are only logged, not raised as events.
			exceptionsDuringLoad = SavegameManager.FinishLoading();
			if (exceptionsDuringLoad != null && exceptionsDuringLoad.Count > 0)
			{
				Debug.LogWarning("There were " + exceptionsDuringLoad.Count + " exceptions during load, but maybe the game is not completely broken after load");
			}
		}

		public override void OnUpdate()
		{
			// Finishing before the work makes this a one-shot update, so Save or Load runs a
			// single time even if it throws.
			Finish();
			try
			{
				switch ((Action)action.Value)
				{
				case Action.SaveGame:
					Save();
					break;
				case Action.LoadGame:
					Load();
					break;
				}
			}
			catch (Exception exception)
			{
				// Either indicator may be null when its prefab is not assigned or its prepare step
				// did not run.
				if (sgi != null)
				{
					sgi.NotifyAboutFail();
				}
				if (lgi != null)
				{
					lgi.NotifyAboutFail();
				}
				Debug.LogWarning(((Action)action.Value).ToString() + " failed, but treating it as non-fatal. See next log line");
				Debug.LogException(exception);
				Fsm.Event(didntDo);
			}
		}

		private void PrepareSave()
		{
			// Skips saving when the global autosave-disabled flag is set or no game is in
			// progress. Finishing in OnEnter means OnUpdate never reaches Save.
			if (FsmVariables.GlobalVariables.GetFsmBool("g autosave disabled").Value || !MenuPanel.GameInProgress)
			{
				Finish();
				Fsm.Event(didntDo);
			}
			else
			{
				sgi = ((UISkin.Instance.saveGameIndicatorPrefab != null) ? CreateIfNeeded.Do<SaveGameIndicator>(UISkin.Instance.saveGameIndicatorPrefab) : null);
			}
		}

		private void Save()
		{
			// All four singletons must exist. Throwing sends control to the catch in OnUpdate,
			// which raises didntDo.
			if (PlayerDatas.Instance == null || SectorStats.Instance == null || MainQuest.Instance == null || ComchannelTip.Instance == null)
			{
				throw new Exception("Can't save right now, either PlayerDatas, SectorStats, MainQuest or ComchannelTip is missing");
			}
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			SavegameManager.BeginSaving();
			PlayerDatas.Instance.Save("player");
			SectorStats.Instance.Save("stats");
			ComchannelTip.Instance.Save("comtip");
			MainQuest.Instance.Save("main quest");
			Sector sector = Sector.Instance;
			// Sector numbers are 1-based, so the count is number minus one. Taking the max with
			// the stored count keeps it from dropping: replaying sector 2 (count 1) when 4 are
			// recorded keeps 4.
			int completedSectorCount = ((!(sector == null)) ? (sector.number - 1) : 0);
			Sector.SaveCompletedSectorCount(Mathf.Max(completedSectorCount, Sector.LoadCompletedSectorCount()));
			SavegameManager.SaveGlobalVars();
			// Stamps the save with the running app version, which Load later compares.
			GameVersionManager.SaveVersion = GameVersionManager.AppVersion;
			SavegameManager.FinishSaving(savefileName);
			stopwatch.Stop();
			Debug.Log("SaveGame completed in " + stopwatch.ElapsedMilliseconds + " ms");
			if (sgi != null)
			{
				sgi.NotifyAboutSuccess();
			}
			Fsm.Event(done);
		}

		private void PrepareLoad()
		{
			// The cameras found here stay disabled for the whole load and are re-enabled in
			// OnExit.
			Camera[] cameras = Object.FindObjectsOfType<Camera>();
			allCameras = cameras;
			foreach (Camera camera in cameras)
			{
				if (camera != null)
				{
					camera.enabled = false;
				}
			}
			lgi = ((UISkin.Instance.loadGameIndicatorPrefab != null) ? CreateIfNeeded.Do<LoadGameIndicator>(UISkin.Instance.loadGameIndicatorPrefab) : null);
		}

		private void Load()
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			SavegameManager.BeginLoading(savefileName);
			SavegameManager.LoadGlobalVars();
			PrefabFinderFromPool prefabFinder = SavegameManager.PrefabFinder;
			GameObject playerDatasGo = LoadGameObject(prefabFinder.playerDatasPrefab.gameObject, "player");
			GameObject sectorStatsGo = LoadGameObject(prefabFinder.sectorStatsPrefab.gameObject, "stats");
			GameObject mainQuestGo = LoadGameObject(prefabFinder.mainQuestPrefab.gameObject, "main quest");
			// Comm tip data is loaded only for saves newer than version 1.0.3, so a 1.0.3 save
			// skips it and a 1.0.4 save loads it.
			GameObject comchannelTipGo = (GameVersionManager.SaveVersion > new GameVersionManager.Version(1u, 0u, 3u)) ? LoadGameObject(prefabFinder.comchannelTipPrefab.gameObject, "comtip") : null;
			// Linking runs only after every object has been created and loaded.
			SavegameManager.LinkGlobalVars();
			SavegameManager.DeepLink(playerDatasGo);
			SavegameManager.DeepLink(sectorStatsGo);
			SavegameManager.DeepLink(mainQuestGo);
			if (comchannelTipGo != null)
			{
				SavegameManager.DeepLink(comchannelTipGo);
			}
			PerFrameCache.InvalidateAllCache();
			exceptionsDuringLoad = SavegameManager.FinishLoading();
			stopwatch.Stop();
			Debug.Log("LoadGame completed in " + stopwatch.ElapsedMilliseconds + " ms");
			// Any collected exception makes the load partial, which the indicator and the chosen
			// event both reflect.
			bool partially = exceptionsDuringLoad != null && exceptionsDuringLoad.Count > 0;
			if (lgi != null)
			{
				lgi.NotifyAboutSuccess(partially, exceptionsDuringLoad);
			}
			Fsm.Event(partially ? donePartially : done);
		}

		/// <summary>
		/// Creates the prefab instance or reuses an existing one, then loads its state from the
		/// key. A prefab without IPrimaryLoadSave makes the cast null and the call throw, which
		/// ends in didntDo.
		/// </summary>
		private static GameObject LoadGameObject(GameObject prefab, string savegameKey)
		{
			GameObject go = CreateIfNeeded.Do(prefab);
			(go.GetComponent(typeof(IPrimaryLoadSave)) as IPrimaryLoadSave).Load(savegameKey);
			return go;
		}
	}
}
