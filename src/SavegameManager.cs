/*
 * Collects the sections of one save in memory and writes them as a single file, then reads that
 * file back and restores global state, spawned child objects and PlayMaker FSM state. Saving runs
 * BeginSaving, then SaveGlobalVars and Save calls that each add one section under a prefix, then
 * FinishSaving. Loading runs BeginLoading, reads sections through CreateReader, then the Link
 * methods resolve object references once every object exists, and FinishLoading returns the errors
 * that were treated as non-fatal. saveFileList is shared by these steps and is null outside a
 * session. HandlePossibleGameUpdate migrates persistent data from older versions step by step.
 */
namespace SOLRETOR {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using HutongGames.PlayMaker;

	public static class SavegameManager {
		/// <summary>
		/// Path segments longer than this are cut to 24 characters plus an 8-digit hex hash, so a
		/// shortened segment is also 32 characters long.
		/// </summary>
		private const int MAX_FILENAME_LENGTH = 32;
		public static int nextSavegameInstanceId = 1;
		static GoLinker globalVarsGoLinker;

		/// <summary>
		/// Maps a section name (prefix plus ".es2") to its serialized bytes for the current save or
		/// load session.
		/// </summary>
		static Dictionary<string, byte[]> saveFileList;
		/// <summary>
		/// Errors caught in LoadChildren during one load. They are handed back by FinishLoading
		/// instead of aborting the load.
		/// </summary>
		static List<System.Exception> loadgameExceptions;

		static PrefabFinderFromPool prefabFinder;
		private const string UNlOCKED_ITEM_OLD_SAVE_PATH = "permanent.es2?tag=unlockedItems";
		public const string AFTER_EA_RESET_AVAILABLE_SAVE_PATH = "game.es2?tag=afterEaResetAvailable";
		/// <summary>
		/// Memory location: writers and readers made from these settings work on byte buffers, not
		/// on files.
		/// </summary>
		static ES2Settings ES2Settings = new ES2Settings(ES2Settings.SaveLocation.Memory);

		/// <summary>
		/// Writes the "global" section. The tag names here must match the reads in LoadGlobalVars.
		/// </summary>
		public static void SaveGlobalVars() {
			using (var w = CreateWriter("global")) {
				w.Write(PlaymakerAction.ResultsPanel.resourcesGiven, "ResultsPanel.resourcesGiven");
				w.Write(PlaymakerAction.GotoMarkersControls.effectVisible, "gotoMarkersVisible");
				// When a menu panel is open, the live time state is not stored. The values that
				// panel's FSM remembered in "last time controls disabled" and "last time scale"
				// are stored instead.
				var nestedInstancePanelGo = GameObject.FindGameObjectWithTag("Menu panel");
				if(nestedInstancePanelGo == null) {
					w.Write(UI.TimePanelControls.ControlsDisabled, "timeControlsDisabled");
					w.Write(SolretorTime.timeScale, "timeScale");
				} else {
					var vars = nestedInstancePanelGo.GetComponent<PlayMakerFSM>().FsmVariables;
					w.Write(vars.GetFsmBool("last time controls disabled").Value, "timeControlsDisabled");
					w.Write(vars.GetFsmFloat("last time scale").Value, "timeScale");
				}
				UI.StarmapLogPanelUI.WriteTo(w, "logLines");
				PlaymakerAction.UnlockPicture.WriteTo(w, "unlockedPictures");
				WorldRules.WriteTo(w, "worldRules.impermanent");
				w.Write(nextSavegameInstanceId, "nextSavegameInstanceId");
				w.Write(IntviewCamera.Instance != null, "isIntview");
				SolretorMutexes.Save(w, SolretorShared.uiLockHolder, "uiLockHolder");
				SolretorMutexes.Save(w, SolretorShared.eventLockHolder, "eventLockHolder");
				SaveFsmVars(w, FsmVariables.GlobalVariables);
				// Passing a null GameObject stores only what was written above and runs no
				// ILoadSave components.
				SavegameManager.Save("global", w, null);
			}
		}

		/// <summary>
		/// Some tags are checked with TagExists so that saves made before those tags existed still
		/// load. The rest are read unconditionally.
		/// </summary>
		public static void LoadGlobalVars() {
			using (var r = CreateReader("global")) {
				if(r.TagExists("ResultsPanel.resourcesGiven")) {
					PlaymakerAction.ResultsPanel.resourcesGiven = r.Read<bool>("ResultsPanel.resourcesGiven");
				}
				PlaymakerAction.GotoMarkersControls.effectVisible = r.Read<bool>("gotoMarkersVisible");
				UI.TimePanelControls.ControlsDisabled = r.Read<bool>("timeControlsDisabled");
				SolretorTime.timeScale = r.Read<float>("timeScale");
				UI.StarmapLogPanelUI.ReadFrom(r, "logLines");
				PlaymakerAction.UnlockPicture.ReadFrom(r, "unlockedPictures");
				WorldRules.ReadFrom(r, "worldRules.impermanent");
				if(r.TagExists("nextSavegameInstanceId")) {
					nextSavegameInstanceId = r.Read<int>("nextSavegameInstanceId");
				}
				var playerPanel = UI.PlayerPanel.Instance;
				if(playerPanel != null) {
					var isIntView = r.TagExists("isIntview") && r.Read<bool>("isIntview");
					if(isIntView) {
						playerPanel.OpenInternalView();
					} else {
						playerPanel.OpenStarmapView();
					}
				}
				// GameObject variables are not set yet. Their saved hierarchy paths are kept in
				// globalVarsGoLinker until LinkGlobalVars runs.
				var vars = LoadFsmVars(r, FsmVariables.GlobalVariables);
				globalVarsGoLinker = new GoLinker(vars);
				var lockSucces1 = SolretorMutexes.Load(r, globalVarsGoLinker, "uiLockHolder");
				var lockSucces2 = SolretorMutexes.Load(r, globalVarsGoLinker, "eventLockHolder");
				// A failed lock load is only logged. The lock holders then stay unresolved instead
				// of stopping the load.
				if(!lockSucces1 || !lockSucces2) {
					Debug.Log("Lost UI and POI locks due to savegame format change. Popups may appear in wrong order briefly after game load");
				}
			}
		}

		/// <summary>
		/// Must run after LoadGlobalVars, which fills globalVarsGoLinker. The linker is cleared at
		/// the end, so it can be used only once per load.
		/// </summary>
		public static void LinkGlobalVars() {
			SolretorShared.uiLockHolder = SolretorMutexes.Link(globalVarsGoLinker, "uiLockHolder", typeof(PlayMakerFSM));
			SolretorShared.eventLockHolder = SolretorMutexes.Link(globalVarsGoLinker, "eventLockHolder", typeof(POI), typeof(PlayMakerFSM));

			if(GameVersionManager.SaveVersion <= new GameVersionManager.Version(1, 0, 3)) {
				//it can happen that if stuck popupfsm is unlocked two dialogbounce activations are queued at once
				//this makes the fsm jump back a bit, and it retriggers the comm channel pressed to star message
				//comm channel pressed to star fsm was not tagged with SolretorMutexes so locking was not a problem back then
				if(SolretorShared.uiLockHolder != null && SolretorShared.uiLockHolder.name.Contains("Comchannel tip")) {
					SolretorShared.uiLockHolder = null;
				}
			}

			var playerFleet = PlayerFleet.Instance;
			if(playerFleet != null) {
				playerFleet.PanTo(true, true);
			}

			globalVarsGoLinker = null;
		}

		/// <summary>
		/// Saves only the direct IPrimaryLoadSave descendants of root, meaning those whose nearest
		/// IPrimaryLoadSave ancestor is root. Each one writes its own section. The "instances" map
		/// of path to prefab id lets LoadChildren spawn them again.
		/// </summary>
		public static void SaveChildren(string filePrefix, GameObject root, ES2Writer w) {
			var instanceMap = new Dictionary<string, string>();
			var components = root.GetComponentsInChildren(typeof(IPrimaryLoadSave), true);

			foreach (var component in components) {
				if (component.gameObject == root) {
					continue; //skip root
				}
				// GetComponentInParent also checks the parent itself, so this finds the nearest
				// IPrimaryLoadSave above the component.
				if (component.transform.parent.GetComponentInParent(typeof(IPrimaryLoadSave)).gameObject != root) {
					continue; //skip deeper level components
				}

				var path = SOLRETOR.TransformUtil.GetPath(component.transform, root.transform);

				//skip "Me" and "Enemy" under player
				if(filePrefix == "player" && (path == "Me" || path == "Enemy")) {
					continue;
				}

				//make duplicate paths unique
				while (instanceMap.ContainsKey(path)) {
					path += "$";
				}

				var wasSaved = (component as IPrimaryLoadSave).Save(filePrefix + "/" + ShortenPath(path));
				// Only components that report a successful save are listed, so LoadChildren never
				// spawns an object that has no section.
				if(wasSaved) {
					instanceMap.Add(path, (component as IPrimaryLoadSave).SavegamePrefabId.ToString());
				}
			}
			w.Write(instanceMap, "instances");
		}

		public static void BeginSaving() {
			saveFileList = new Dictionary<string, byte[]>();
		}

		/// <summary>
		/// Lets each ILoadSave component on gameObject append to w, then stores the writer's bytes
		/// as one section. Dictionary.Add throws if the same prefix is saved twice in one session.
		/// </summary>
		public static void Save(string filePrefix, ES2Writer w, GameObject gameObject) {
			if(gameObject != null) {
				var components = gameObject.GetComponents(typeof(ILoadSave));
				foreach (ILoadSave p in components) {
					p.Save(w);
				}
			}
			saveFileList.Add(filePrefix + ".es2", w.stream.ReadAllBytes());
		}

		/// <summary>
		/// File layout: the format number 1, the section count, then the name and the byte array of
		/// each section. BeginLoading reads the same order. saveFileList is cleared, so BeginSaving
		/// must run before the next save.
		/// </summary>
		public static void FinishSaving(string fileName) {
			using (var w = ES2Writer.Create(fileName)) {
				w.Write(1);
				w.Write(saveFileList.Count);
				foreach (var kv in saveFileList) {
					w.Write(kv.Key);
					w.Write(kv.Value); //write as byte[]
				}
				w.Save(false);
			}
			saveFileList = null;
		}

		/// <summary>
		/// Returns false and leaves saveFileList null if the file cannot be read or parsed. The
		/// format number is read only to skip past it.
		/// </summary>
		public static bool BeginLoading(string savefileName) {
			try {
				saveFileList = new Dictionary<string, byte[]>();
				loadgameExceptions = new List<System.Exception>();
				using (var r = ES2Reader.Create(savefileName)) {
					/*format version*/ r.Read<int>();
					var len = r.Read<int>();
					for (int i = 0; i < len; i++) {
						var key = r.Read<string>();
						var value = r.ReadArray<byte>(); //read as byte[]
						saveFileList.Add(key, value);
					}
				}
				return true;
			} catch (System.Exception) {
				saveFileList = null;
				return false;
			}
		}

		public static List<System.Exception> FinishLoading() {
			saveFileList = null;
			return loadgameExceptions;
		}

		/// <summary>
		/// The prefix is not used. Every writer writes to a fresh memory buffer, and Save files the
		/// bytes under the prefix.
		/// </summary>
		public static ES2Writer CreateWriter(string filePrefix) {
			return ES2Writer.Create(ES2Settings);
		}

		public static ES2Reader CreateReader(string filePrefix) {
			// Throws KeyNotFoundException if the loaded file has no section for this prefix.
			return ES2Reader.Create(saveFileList[filePrefix + ".es2"], ES2Settings);
		}

		public static void LoadSecondaryComponents(ES2Reader r, GameObject root) {
			var components = root.GetComponents(typeof(ILoadSave));
			foreach (ILoadSave p in components) {
				p.Load(r);
			}
		}

		public static void LinkSecondaryComponents(GameObject root) {
			var components = root.GetComponents(typeof(ILoadSave));
			foreach (ILoadSave p in components) {
				p.Link();
			}
		}

		/// <summary>
		/// Calls Link on every IPrimaryLoadSave in the hierarchy, including inactive ones. This
		/// must run after all Load calls, so that references can resolve to objects loaded in any
		/// order.
		/// </summary>
		public static void DeepLink(GameObject root) {
			var components = root.GetComponentsInChildren(typeof(IPrimaryLoadSave), true);

			foreach (var component in components) {
				if (component == null) {
					continue;
				}
				var com = component.GetComponent(typeof(IPrimaryLoadSave)) as IPrimaryLoadSave;
				com.Link();
			}
		}

		/// <summary>
		/// Rebuilds what SaveChildren stored. Existing saveable spawned children are removed first,
		/// then each saved key is instantiated under its parent path and loaded from its own
		/// section.
		/// </summary>
		public static void LoadChildren(string filePrefix, GameObject root, ES2Reader r) {
			var prefabFinder = PrefabFinder;
			var instanceMap = r.ReadDictionary<string, string>("instances");
			// This throws before the try block, so it reaches the caller instead of being recorded
			// as non-fatal.
			if(instanceMap.Count > 0 && prefabFinder == null) {
				throw new System.ArgumentNullException("instances");
			}

			try {
				//destroy children from previous savegame and disable them to prevent reflection/ontriggerenter
				var instantiates = root.GetComponentsInChildren<Instantiate>(true);
				foreach(var inst in instantiates) {
					if(inst.isSaveable) {
						inst.DoDestroy();
						inst.enabled = false;
					}
				}

				//instantiate children from previous savegame
				foreach(var key in instanceMap.Keys) {
					var parts = key.Split('/');
					// Example: the key "Hull/Slot A/Turret$" gives the parent path "Hull/Slot A"
					// and the object name "Turret".
					var parentPath = string.Join("/", parts, 0, parts.Length - 1);
					var prefabId = instanceMap[key];
					var goName = parts[parts.Length - 1].Replace("$", string.Empty);

					var parentTform = root.transform.Find(parentPath);
					// Keys whose parent no longer exists in the hierarchy are skipped with an
					// error, and loading goes on with the next key.
					if(parentTform == null) {
						Debug.LogError("Savegame has key \"" + key + "\", but root \"" + root.name + "\" does not have parent path in hierarcy. Outdated savegame? Igoring");
						continue;
					}

					int prefabIdReadHashCode;
					var prefabToInstantiate = (int.TryParse(prefabId, out prefabIdReadHashCode)) ? //if saved id as string is valid number treat it as id
						prefabFinder.FindById(prefabIdReadHashCode) : //it was int prefabId in old savegames
						prefabFinder.FindById(prefabId.GetHashCode() & int.MaxValue); //it is name (hash code) now

					if(prefabToInstantiate == null) {
						Debug.LogError("Savegame has key \"" + key + "\" where prefab \"" + prefabId + "\" should be instantiated, but no such prefab can be found from " + prefabFinder);
						continue;
					}

					var newGo = GameObject.Instantiate(prefabToInstantiate, parentTform);
					newGo.name = goName;
					//stop parent's instantiate from spawning again
					var disableInstantiateComp = parentTform.GetComponent<Instantiate>();
					if(disableInstantiateComp != null) {
						disableInstantiateComp.enabled = false;
					}

					var ses = newGo.GetComponent(typeof(IPrimaryLoadSave)) as IPrimaryLoadSave;
					if(ses == null) {
						Debug.LogError("Savegame key \"" + key + "\" instantiated (prefab \"" + prefabId + "\"), but it should not have been saved. Can not call Load on that instance. Outdated savegame?");
						continue;
					}
					// The key still has its "$" marks here, so it matches the section name
					// SaveChildren used.
					ses.Load(filePrefix + "/" + ShortenPath(key));
				}
			} catch(System.Exception e) {
				Debug.Log("Exception during game load, treating as non-fatal. See next log line");
				Debug.LogException(e);
				loadgameExceptions.Add(e);
			}
		}

		public static void SaveFsm(ES2Writer w, PlayMakerFSM fsm) {
			if(w == null || fsm == null) {
				return;
			}
			SaveFsmVars(w, fsm.FsmVariables);
			// A disabled FSM stores an empty state name. LinkFsm then leaves it disabled.
			w.Write((fsm.enabled) ? fsm.ActiveStateName : string.Empty, "_a");
		}

		/// <summary>
		/// The suffix lets several variable sets share one writer without their tags clashing.
		/// LoadFsmVars must use the same suffix.
		/// </summary>
		public static void SaveFsmVars(ES2Writer w, FsmVariables vars, string suffix = "") {
			var namedVars = vars.GetAllNamedVariables();
			w.Write(CreateDictForFsmVarType<float>(VariableType.Float, namedVars), "_f" + suffix);
			w.Write(CreateDictForFsmVarType<int>(VariableType.Int, namedVars), "_i" + suffix);
			w.Write(CreateDictForFsmVarType<bool>(VariableType.Bool, namedVars), "_b" + suffix);
			w.Write(CreateDictForFsmVarType<string>(VariableType.String, namedVars), "_s" + suffix);
			w.Write(CreateDictForFsmVarType<Vector2>(VariableType.Vector2, namedVars), "_2" + suffix);
			w.Write(CreateDictForFsmVarType<Vector3>(VariableType.Vector3, namedVars), "_3" + suffix);
			w.Write(CreateDictForFsmVarType<Color>(VariableType.Color, namedVars), "_c" + suffix);
			w.Write(CreateDictForFsmVarType<Quaternion>(VariableType.Quaternion, namedVars), "_q" + suffix);

			var goLinks = new Dictionary<string, string>();
			foreach(var x in vars.GameObjectVariables) {
				//these variables is linked by hierarchy path
				goLinks.Add(x.Name, x.Value == null ? string.Empty : SOLRETOR.TransformUtil.GetPath(x.Value.transform));
			}
			w.Write(goLinks, "_r" + suffix);
		}

		/// <summary>
		/// A negative seed means the object has not been randomized yet. The chosen seed is
		/// returned through ref so the caller can save it, and the randomizer component is then
		/// removed so it cannot run again.
		/// </summary>
		public static void RandomizeGo(GameObject go, ref int seed) {
			if(seed < 0) {
				seed = SolretorRandom.positiveIntValue;
				var ower = (go.GetComponent(typeof(IRandomizer))) as MonoBehaviour;
				if(ower != null) {
					(ower as IRandomizer).Randomize(seed);
				}
				GameObject.Destroy(ower);
			}
		}

		/// <summary>
		/// Uses the saved seed to rebuild only the fields that the savegame does not store, then
		/// removes the randomizer component.
		/// </summary>
		public static void LoadRandomizedGo(GameObject go, int seed) {
			var ower = (go.GetComponent(typeof(IRandomizer))) as MonoBehaviour;
			if(ower != null) {
				(ower as IRandomizer).RandomizeNonSavegameFields(seed);
				GameObject.Destroy(ower);
			}
		}

		/// <summary>
		/// Restores the variables and reads the saved state name. The FSM stays disabled until
		/// LinkFsm sets that state.
		/// </summary>
		public static GoLinker LoadFsm(ES2Reader r, PlayMakerFSM fsm) {
			fsm.enabled = false; //this prevents running the post-instantiated state
			var vars = LoadFsmVars(r, fsm.FsmVariables);
			var state = r.Read<string>("_a");
			var p = new GoLinker(vars, state);
			return p;
		}

		/// <summary>
		/// Returns the "_r" map of variable name to hierarchy path. The caller wraps it in a
		/// GoLinker, which resolves the references in the link phase.
		/// </summary>
		static Dictionary<string, string> LoadFsmVars(ES2Reader r, FsmVariables vars, string suffix = "") {
			LoadFsmVarsFromDict(r.ReadDictionary<string, float>("_f" + suffix), VariableType.Float, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, int>("_i" + suffix), VariableType.Int, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, bool>("_b" + suffix), VariableType.Bool, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, string>("_s" + suffix), VariableType.String, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, Vector2>("_2" + suffix), VariableType.Vector2, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, Vector3>("_3" + suffix), VariableType.Vector3, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, Color>("_c" + suffix), VariableType.Color, vars);
			LoadFsmVarsFromDict(r.ReadDictionary<string, Quaternion>("_q" + suffix), VariableType.Quaternion, vars);

			return r.ReadDictionary<string, string>("_r" + suffix);
		}

		public static void LinkFsm(GoLinker p, PlayMakerFSM fsm) {
			if(p == null || fsm == null) {
				return;
			}
			LinkFsmVars(p, fsm.FsmVariables);
			// An empty state name, saved for an FSM that was disabled, keeps it disabled.
			if(!string.IsNullOrEmpty(p.fsmState)) {
				fsm.SetState(p.fsmState);
				fsm.enabled = true;
			} else {
				fsm.enabled = false;
			}
		}

		static void LinkFsmVars(GoLinker p, FsmVariables vars) {
			if(p == null || vars == null) {
				return;
			}
			foreach(var x in vars.GameObjectVariables) {
				//fsmvar gameobject linking is custom implementation, do it here
				x.Value = p.LinkGoRef(x.Name);
			}
		}

		/// <summary>
		/// Shortens each '/'-separated segment separately, so the number of path levels stays the
		/// same. A null path is returned unchanged.
		/// </summary>
		static string ShortenPath(string path) {
			if(path == null) {
				return null;
			}
			var parts = path.Split('/');
			for(int i = 0; i < parts.Length; i++) {
				var substr = parts[i];
				parts[i] = (substr.Length <= MAX_FILENAME_LENGTH) ? 
					substr : substr.Substring(0, 24) + substr.GetHashCode().ToString("x8");
			}
			var pa = string.Join("/", parts);
			return pa;
		}

		static Dictionary<string, T> CreateDictForFsmVarType<T>(VariableType vt, NamedVariable[] nvs) {
			var dict = new Dictionary<string, T>();
			foreach(var x in nvs) {
				if(x.VariableType == vt) {
					// If an FSM has two variables of this type with the same name, the first value
					// is kept and the duplicate is logged.
					if(!dict.ContainsKey(x.Name)) {
						dict.Add(x.Name, (T)x.RawValue);
					} else {
						Debug.LogError("Some Playmaker FSM has a variable with same name twice! Fix that prefab! Ignoring this for now, but savegame may contain invalid data for this var. Var name " + x.Name);
					}
				}
			}
			return dict;
		}

		/// <summary>
		/// Variables that have no entry in the dictionary keep their current values.
		/// </summary>
		static void LoadFsmVarsFromDict<T>(Dictionary<string, T> dir, VariableType vt, FsmVariables vars) {
			var namedVars = vars.GetNamedVariables(vt);
			foreach(var x in namedVars) {
				if(dir.ContainsKey(x.Name)) {
					x.RawValue = dir[x.Name];
				}
			}
		}

		public static PrefabFinderFromPool PrefabFinder {
			get {
				// If the asset cannot be found, this stays null and the load is tried again on the
				// next access.
				if(prefabFinder == null) {
					prefabFinder = Resources.Load<PrefabFinderFromPool>("PrefabFinder");
				}
				return prefabFinder;
			}
		}

		/// <summary>
		/// Deletes every file in the persistent data folder except those whose name contains
		/// "output_log.txt". The profile UID is read first and written back afterwards.
		/// </summary>
		public static void DeleteAllSavedDataExceptProfileUID() {
			var uid = PlayerProfile.UID;
			var files = ES2.GetFiles(Application.persistentDataPath + "/");
			foreach (var file in files) {
				if(!file.Contains("output_log.txt")) {
					ES2.Delete(file);
				}
			}
			PlayerProfile.ReSaveUID(uid);
		}

		/// <summary>
		/// Nothing is migrated for an invalid app version, a fresh install (the save version is set
		/// to the app version) or a save newer than the app.
		/// </summary>
		public static void HandlePossibleGameUpdate() {
			var appV = GameVersionManager.AppVersion;
			var saveV = GameVersionManager.SaveVersion;
			if(appV.IsInvalid) {
				Debug.LogError("App version is invalid. Skipping savegame checks");
				return;
			}

			if(saveV.IsInvalid) {
				Debug.Log("Detected fresh install. Preparing save folder for app version: " + appV);
				GameVersionManager.SaveVersion = appV;
				return;
			}

			if(appV < saveV) {
				Debug.LogError("App version " + appV + " is lower than save version " + saveV + ", this may cause issues");
				return;
			}

			try {
				// Steps saveV forward and runs each migration whose version matches, so migrations
				// run in version order. After the 0.x steps the stored save version is updated.
				// The 1.0.3 and 1.0.5 steps do not update it.
				do {
					saveV++;
					//do the version updates in correct order
					if(saveV.major == 0 && saveV.minor == 42 && saveV.release == 0) {
						Debug.Log("Updating save folder to " + saveV);
						UpdateTo_0_42();
						GameVersionManager.SaveVersion = saveV;
					}

					if(saveV.major == 0 && saveV.minor == 43 && saveV.release == 0) {
						Debug.Log("Updating save folder to " + saveV);
						UpdateTo_0_43();
						GameVersionManager.SaveVersion = saveV;
					}

					if(saveV.major == 0 && saveV.minor == 52 && saveV.release == 0) {
						Debug.Log("Updating save folder to " + saveV);
						UpdateTo_0_52();
						GameVersionManager.SaveVersion = saveV;
					}

					if(saveV.major == 1 && saveV.minor == 0 && saveV.release == 3) {
						Debug.Log("Updating save folder to " + saveV);
						UpdateTo_1_0_3();
					}

					if(saveV.major == 1 && saveV.minor == 0 && saveV.release == 5) {
						Debug.Log("Updating save folder to " + saveV);
						UpdateTo_1_0_5();
					}
				} while(saveV < appV);
			} catch(System.Exception e) {
				Debug.LogWarning("Save folder update to " + saveV + " failed. Giving up. See next log line");
				Debug.LogException(e);
			}
		}

		static void UpdateTo_0_42() {
			SolretorES2.ListAdd<string>(UNlOCKED_ITEM_OLD_SAVE_PATH, "Weirdship 1");
		}

		static void UpdateTo_0_43() {
			SolretorES2.ListAdd<string>(UNlOCKED_ITEM_OLD_SAVE_PATH, "SP33");
		}

		static void UpdateTo_0_52() {
			//unlock 3 Gardenship along with Sekvoia Mark 3
			if(SolretorES2.ListContains<string>(UNlOCKED_ITEM_OLD_SAVE_PATH, "Sekvoia Mark 3")) {
				SolretorES2.ListAdd<string>(UNlOCKED_ITEM_OLD_SAVE_PATH, "3 Gardenship");
			}

			//update permanent perks old string name list to new id-int save format
			string oldSaveKey = "permanent.es2?tag=permPerks";
			if(!ES2.Exists("permanent.es2?tag=permPerkIds") && ES2.Exists(oldSaveKey)) {
				var nameMap = new Dictionary<string, int> {
						{ "Perk augment 02 targeting software",		1577853994 },
						{ "Perk augment 01 maneuvering jets",		1913754090 },
						{ "Perk augment 03 deflection",				82318717 },
					};

				var savedName = ES2.LoadList<string>(oldSaveKey);
				var savedIds = new List<int>();
				foreach(var name in savedName) {
					if(nameMap.ContainsKey(name)) {
						savedIds.Add(nameMap[name]);
					}
				}
				ES2.Save(savedIds, "permanent.es2?tag=permPerkIds");
				ES2.Delete(oldSaveKey);

				Debug.Log("Updated permanent perk save format (mapped " + savedName.Count + " perk names to " + savedIds.Count + " ids)");
			}

			//update unlocked item old string name list to new id-int save format
			oldSaveKey = UNlOCKED_ITEM_OLD_SAVE_PATH;
			if(!ES2.Exists("permanent.es2?tag=unlockedItemIds") && ES2.Exists(oldSaveKey)) {
				var nameMap = new Dictionary<string, int> {
					{ "SP33", 487234563 },
					{ "Sekvoia Mark 3", 2103659466 },
					{ "Weirdship 1", 1809014558 },
					{ "Athena", 1939804939 },
					{ "Rat ship player", 578937222 },
					{ "Bluestar MK III scientific", 1772361532 },
					{ "Perk add explosives", 153460441 },
					{ "Perk add fuel 2", 1636676425 },
					{ "Perk add fuel 3", 1636676426 },
					{ "Perk add organics 2", 1672628015 },
					{ "Perk add organics 3", 1672628016 },
					{ "Perk add organics 2 random", 1312794238 },
					{ "Perk artifact, nontech", 1821549491 },
					{ "Perk artifact, tech", 907839204 },
					{ "Perk crew unskilled", 484808345 },
					{ "Perk crew beedroid engineer", 141752450 },
					{ "Perk crew best marine", 2060998335 },
					{ "Perk crew rat mercs -creds", 2140969742 },
					{ "Perk drone DIY repairbot", 1599767297 },
					{ "Perk drone DIY gunnery", 1559698830 },
					{ "Perk module DIY backup warpdrive", 1860396564 },
					{ "Perk module DIY random nonweapon", 996292804 },
					{ "Perk nuke barrel", 1362449879 },
					{ "Perk nuke old", 1852263270 },
					{ "Perk pack, organics", 1105713209 },
				};

				var savedName = ES2.LoadList<string>(oldSaveKey);
				var savedIds = new List<int>();
				foreach(var name in savedName) {
					if(nameMap.ContainsKey(name)) {
						savedIds.Add(nameMap[name]);
					}
				}
				ES2.Save(savedIds, "permanent.es2?tag=unlockedItemIds");
				ES2.Delete(UNlOCKED_ITEM_OLD_SAVE_PATH);

				Debug.Log("Updated unlocked item save format (mapped " + savedName.Count + " item names to " + savedIds.Count + " ids)");
			}
		}

		static void UpdateTo_1_0_3() {
			// The shown count starts out equal to the completed count.
			var shownSectorCount = Sector.LoadCompletedSectorCount();
			Sector.SaveCompletedSectorCountShown(shownSectorCount);
		}

		static void UpdateTo_1_0_5() {
			// Writes true only if the flag has never been saved, so an existing value is kept.
			if(!ES2.Exists(AFTER_EA_RESET_AVAILABLE_SAVE_PATH)) {
				ES2.Save(true, AFTER_EA_RESET_AVAILABLE_SAVE_PATH);
			}
		}
	}
}
