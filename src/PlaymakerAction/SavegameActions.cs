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
	/// <summary>
	/// Preparation happens in OnEnter and the work in the first OnUpdate, so the indicator can
	/// appear for a frame before the blocking save or load.
	/// </summary>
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

		private static string savefileName = "slot1.es2";

		[ObjectType(typeof(Action))]
		public FsmEnum action;

		public FsmEvent done;

		public FsmEvent donePartially;

		public FsmEvent didntDo;

		private List<Exception> exceptionsDuringLoad;

		private SaveGameIndicator sgi;

		private LoadGameIndicator lgi;

		private Camera[] allCameras;

		public override void OnEnter()
		{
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
				((FsmStateAction)this).Finish();
				break;
			}
		}

		public override void OnExit()
		{
			// Cameras are only turned off for loads, so only loads need them back on.
			if ((Action)action.Value != Action.LoadGame)
			{
				return;
			}
			if (allCameras != null)
			{
				Camera[] array = allCameras;
				foreach (Camera val in array)
				{
					if ((Object)val != (Object)null)
					{
						((Behaviour)val).enabled = true;
					}
				}
			}
			// Runs again on exit even though Load already called it, and the result replaces the
			// list stored there.
			exceptionsDuringLoad = SavegameManager.FinishLoading();
			if (exceptionsDuringLoad != null && exceptionsDuringLoad.Count > 0)
			{
				Debug.LogWarning((object)("There were " + exceptionsDuringLoad.Count + " exceptions during load, but maybe the game is not completely broken after load"));
			}
		}

		public override void OnUpdate()
		{
			((FsmStateAction)this).Finish();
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
				// Any failure is reported to whichever indicator exists and sent as didntDo
				// instead of being rethrown.
				if ((Object)sgi != (Object)null)
				{
					sgi.NotifyAboutFail();
				}
				if ((Object)lgi != (Object)null)
				{
					lgi.NotifyAboutFail();
				}
				Debug.LogWarning((object)((Action)action.Value).ToString() + " failed, but treating it as non-fatal. See next log line");
				Debug.LogException(exception);
				((FsmStateAction)this).Fsm.Event(didntDo);
			}
		}

		private void PrepareSave()
		{
			FsmBool value = FsmVariables.GlobalVariables.GetFsmBool("g autosave disabled");
			// A save is skipped with didntDo when autosave is disabled globally or no game is
			// running.
			if (value.Value || !MenuPanel.GameInProgress)
			{
				((FsmStateAction)this).Finish();
				((FsmStateAction)this).Fsm.Event(didntDo);
			}
			else
			{
				sgi = ((UISkin.Instance.saveGameIndicatorPrefab != null) ? CreateIfNeeded.Do<SaveGameIndicator>(UISkin.Instance.saveGameIndicatorPrefab) : null);
			}
		}

		private void Save()
		{
			// All four singletons must exist because each one writes its own key below.
			if ((Object)PlayerDatas.Instance == (Object)null || (Object)SectorStats.Instance == (Object)null || (Object)MainQuest.Instance == (Object)null || (Object)ComchannelTip.Instance == (Object)null)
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
			Sector instance = Sector.Instance;
			// Sectors before the current one count as completed, e.g. sector 4 gives 3; the stored
			// count only ever grows through Max.
			int num = ((!((Object)instance == (Object)null)) ? (instance.number - 1) : 0);
			int a = Sector.LoadCompletedSectorCount();
			Sector.SaveCompletedSectorCount(Mathf.Max(num, a));
			SavegameManager.SaveGlobalVars();
			// The save is stamped with the running version, which Load compares to decide which
			// keys exist.
			GameVersionManager.SaveVersion = GameVersionManager.AppVersion;
			SavegameManager.FinishSaving(savefileName);
			stopwatch.Stop();
			Debug.Log((object)("SaveGame completed in " + stopwatch.ElapsedMilliseconds + " ms"));
			if ((Object)sgi != (Object)null)
			{
				sgi.NotifyAboutSuccess();
			}
			((FsmStateAction)this).Fsm.Event(done);
		}

		private void PrepareLoad()
		{
			// Every camera is disabled during loading and turned back on in OnExit.
			Camera[] array = Object.FindObjectsOfType<Camera>();
			allCameras = array;
			Camera[] array2 = array;
			foreach (Camera val in array2)
			{
				if ((Object)val != (Object)null)
				{
					((Behaviour)val).enabled = false;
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
			GameObject val = LoadGameObject(((Component)prefabFinder.playerDatasPrefab).gameObject, "player");
			GameObject val2 = LoadGameObject(((Component)prefabFinder.sectorStatsPrefab).gameObject, "stats");
			GameObject val3 = LoadGameObject(((Component)prefabFinder.mainQuestPrefab).gameObject, "main quest");
			// Saves from version 1.0.3 or older hold no "comtip" key, so that object is not loaded
			// for them.
			GameObject val4 = (GameVersionManager.SaveVersion > new GameVersionManager.Version(1u, 0u, 3u)) ? LoadGameObject(((Component)prefabFinder.comchannelTipPrefab).gameObject, "comtip") : null;
			// Linking runs only after every object is loaded, so references between objects can
			// resolve.
			SavegameManager.LinkGlobalVars();
			SavegameManager.DeepLink(val);
			SavegameManager.DeepLink(val2);
			SavegameManager.DeepLink(val3);
			if ((Object)val4 != (Object)null)
			{
				SavegameManager.DeepLink(val4);
			}
			PerFrameCache.InvalidateAllCache();
			exceptionsDuringLoad = SavegameManager.FinishLoading();
			stopwatch.Stop();
			Debug.Log((object)("LoadGame completed in " + stopwatch.ElapsedMilliseconds + " ms"));
			// Errors during loading produce donePartially instead of a failure.
			bool partially = exceptionsDuringLoad != null && exceptionsDuringLoad.Count > 0;
			if ((Object)lgi != (Object)null)
			{
				lgi.NotifyAboutSuccess(partially, exceptionsDuringLoad);
			}
			((FsmStateAction)this).Fsm.Event(partially ? donePartially : done);
		}

		/// <summary>
		/// The prefab must carry an IPrimaryLoadSave component.
		/// </summary>
		private static GameObject LoadGameObject(GameObject prefab, string savegameKey)
		{
			GameObject val = CreateIfNeeded.Do(prefab);
			(val.GetComponent(typeof(IPrimaryLoadSave)) as IPrimaryLoadSave).Load(savegameKey);
			return val;
		}
	}
}
