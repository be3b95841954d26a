/*
 * Holds one starmap sector's data and scene links: display text, map size, perks, visual options,
 * and a PlayMaker FSM that builds the map from a seed. Generate writes the seed into the FSM and
 * fires "generate"; UpdateWarpLineVisuals then matches WarpLine children to the stars' links. Save
 * writes ids, transform, map size, FSM and children, and Load reads them back. Load keeps the
 * FSM's linker until Link is called. Instance points at the enabled sector, and static helpers
 * keep the completed-sector counters in a permanent save file.
 */
using UnityEngine;
using System.Collections.Generic;

using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;

namespace SOLRETOR
{
	public class Sector : MonoBehaviourExtended, IPrimaryLoadSave, IHasDisplayNameLocalized, IHasDontLocalizeHint, IHasSavegamePrefabId
	{
		public const string TAG = "Starmap objs";
		public static Sector Instance {get; private set;}

		[Localized] public string displayName;
		public int number;
		[Localized, TextArea] public string description;
		public Sprite menuSprite;
		[Tooltip("If set then SectorSelection.lockedSectorDisplayName is overridden. No sector number substitution is done like in SectorSelection.lockedSectorDisplayName (see Playmaker action)")]
		[Localized] public string overrideLockedDisplayName;
		[Tooltip("If set then SectorSelection.lockedSectorDescription is overridden")]
		[Localized] public string overrideLockedDescription;
		[Tooltip("If set then SectorSelection.lockedSectorSprite is overridden")]
		public Sprite overrideLockedMenuSprite;

		[Tooltip("When player starts this sector, either he finished previous sector or started new game from this, all crew (except drones) get this many skill points for leveling up")]
		public int skillPointsPerCrewToGive;
		public int startFatePoints;
		public bool canStartFromThis;

		public int mapWidth = 1600;
		public int mapHeight = 900;

		[Tooltip("Perk items that will be unlocked when this sector is completed")]
		public GameObjectPool sectorEndUnlockablePerkPool;
		[Tooltip("List here perks that are unlocked from POIs or by some other means. It is used to calculate total perk count is Sector Summary panel")]
		public Perk[] otherUnlockablePerks;

		[Tooltip("SOS beacon will spawn this when used")]
		public GameObject sosPoiPrefabOrPool;
		[Tooltip("VisualSettings.warpLinePrefab instances will be placed in here")]
		public Transform warpLinesContainer;
		[Tooltip("If player engine is on then this animation is turned on too")]
		public Animator intviewBgAnimator;

		[Tooltip("All GOs with Asteroid component with useSectorColorTint checked will have their SpriteRenderers' color overridden by this")]
		public Color colorTint = Color.white;
		[Tooltip("If set then SpriteRenderers with SceneBg script are flipped, but only if their useSectorFlip is set")]
		public bool flipBackgroundsRandomly = true;

		public bool dontLocalizeHint;
		[HideInInspector] public int savegamePrefabId;
		int cachedAbsSeed;
		public List<string> deprecatedWarpMap;
		GoLinker goLinker;

		const string CSC_SAVE_PATH = "permanent.es2?tag=csc";
		const string CSC_SHOWN_SAVE_PATH = "permanent.es2?tag=cscShown";

		/// <summary>
		/// Gives "Sector 3" when displayName is empty and "Sector 3 - " plus the name otherwise.
		/// Both text parts pass through TT.
		/// </summary>
		public string DisplayNameLocalized {get{return TT("Sector")+ " " + number + (string.IsNullOrEmpty(displayName) ? string.Empty : " - " + TT(displayName));}}
		public bool DontLocalizeHint {get{return dontLocalizeHint;}}

		public bool IsSaveable {get{return true;}}
		public int SavegamePrefabId {get{return savegamePrefabId;}}
		public int SavegameInstanceId {get; private set;}

		[ContextMenu("Regen SavegamePrefabId")]
		void RegenSavegamePrefabId() {savegamePrefabId = name.GetHashCode() & int.MaxValue;}

		PlayMakerFSM Fsm {get{return this.GetCachedComponent<PlayMakerFSM>(destroyIfMissing:true);}}

		/// <summary>
		/// A cached 0 counts as not yet loaded, so a seed whose absolute value is 0 is read from
		/// the FSM on every call. Any other seed is read once and kept, even if the FSM's seed
		/// changes later.
		/// </summary>
		void CacheAbsSeed()
		{
			if (cachedAbsSeed == 0)
				cachedAbsSeed = Mathf.Abs(Fsm.FsmVariables.GetFsmInt("seed").Value);
		}

		/// <summary>
		/// For seed 17, 17 % 2 = 1 flips X and 17 % 11 = 6 flips Y. For seed 4, neither flips,
		/// since 4 % 2 = 0 and 4 % 11 = 4 is not above 5.
		/// </summary>
		public bool FlipBgX {get {CacheAbsSeed();return flipBackgroundsRandomly ? (cachedAbsSeed % 2) > 0 : false;}}
		public bool FlipBgY {get {CacheAbsSeed();return flipBackgroundsRandomly ? (cachedAbsSeed % 11) > 5 : false;}}

		/// <summary>
		/// True when at least one collider on the asteroid layer covers pos. Hits go into the
		/// shared SolretorShared.Colliders1 buffer.
		/// </summary>
		public bool CheckIfInsideAsteroids(Vector3 pos)
		{
			return Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Asteroids) > 0;
		}

		public bool CheckIfInsideClouds(Vector3 pos)
		{
			return Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Clouds) > 0;
		}

		/// <summary>
		/// The FSM is disabled after the event so it stops running once the map is built. Call this
		/// before FlipBgX or FlipBgY so they cache the new seed.
		/// </summary>
		public void Generate(int levelSeed)
		{
			var fsm = Fsm;
			fsm.FsmVariables.GetFsmInt("seed").Value = levelSeed;
			fsm.SendEvent("generate");
			fsm.enabled = false;
		}

		/// <summary>
		/// Reconciles child WarpLine objects with the star links. Each link reuses a line that
		/// RepresentsLinkBetween matches, a missing line is instantiated, and any line left
		/// unmatched is destroyed. Nothing happens without a VisualSettings instance and warp line
		/// prefab.
		/// </summary>
		[ContextMenu("UpdateWarpLineVisuals")]
		public void UpdateWarpLineVisuals()
		{
			var prefab = VisualSettings.Instance != null ? VisualSettings.Instance.warpLinePrefab : null;
			if (prefab == null)
				return;

			var allWarpLines = new List<WarpLine>();
			foreach (Transform child in warpLinesContainer)
			{
				allWarpLines.Add(child.GetComponent<WarpLine>());
			}

			// Each line is listed here once, even when several links match it, so the delete pass
			// keeps it.
			var usedWarpLines = new List<WarpLine>();
			foreach (Star a in PerFrameCache.CachedStars)
			{
				foreach (Star b in a.links) // for each road from star a to star b
				{
					// find existing line
					var line = allWarpLines.Find(wl => wl != null && wl.RepresentsLinkBetween(a, b));
					// if not found, instantiate it
					if (line == null)
					{
						line = InstantiateWarpLine(prefab, a, b);
						allWarpLines.Add(line);
					}
					// mark line used
					if (!usedWarpLines.Contains(line))
						usedWarpLines.Add(line);
				}
			}

			// delete unused lines
			foreach (var wl in allWarpLines)
			{
				if (usedWarpLines.Contains(wl))
					continue;
				// Unity's Destroy takes effect at the end of the frame, so removed lines stay as
				// children until then.
				Destroy(wl.gameObject);
			}
		}

		WarpLine InstantiateWarpLine(WarpLine warpLinePrefab, Star a, Star b)
		{
			var line = Instantiate(warpLinePrefab, parent : warpLinesContainer);
			line.name = a.name + " to " + b.name;
			line.SetStartAndEnd(a, b);
			return line;
		}

		void Awake()
		{
			// Each Sector takes the next number from SavegameManager's shared counter, so
			// instances created in one session get distinct ids. Load may replace this id with the
			// saved one.
			var instId = SavegameManager.nextSavegameInstanceId++;
			SavegameInstanceId = instId;
		}

		public bool Save(string filePrefix)
		{
			if (!IsSaveable)
				return false;

			using (var writer = SavegameManager.CreateWriter(filePrefix))
			{
				// These tag names are the ones Load reads; renaming a tag on one side breaks the
				// other.
				writer.Write(SavegameInstanceId, "id");
				writer.Write(transform, "transform");

				writer.Write(mapWidth, "mapWidth");
				writer.Write(mapHeight, "mapHeight");

				// no more warp map as warp lines are child objects now

				SavegameManager.SaveFsm(writer, Fsm);
				SavegameManager.SaveChildren(filePrefix, gameObject, writer);
				SavegameManager.Save(filePrefix, writer, gameObject);
			}
			return true;
		}

		public void Load(string filePrefix)
		{
			using (var reader = SavegameManager.CreateReader(filePrefix))
			{
				// A file without "id" keeps the id assigned in Awake.
				if (reader.TagExists("id"))
					SavegameInstanceId = reader.Read<int>("id");

				reader.ReadComponent("transform", gameObject);

				mapWidth = reader.Read<int>("mapWidth");
				mapHeight = reader.Read<int>("mapHeight");

				// The linker returned here is held until Link runs, which must come after Load and
				// clears it.
				goLinker = SavegameManager.LoadFsm(reader, Fsm);

				// Save does not write "warpMap"; it is read into deprecatedWarpMap only when a
				// file contains it.
				if (reader.TagExists("warpMap"))
					deprecatedWarpMap = reader.ReadList<string>("warpMap");
				SavegameManager.LoadChildren(filePrefix, gameObject, reader);
			}
		}

		public void Link()
		{
			SavegameManager.LinkFsm(goLinker, Fsm);
			goLinker = null;
		}

		void OnEnable()
		{
			// Instance follows the enabled component and becomes null when it is disabled, so
			// readers such as SectorCamera check for null.
			Instance = this;
		}

		void OnDisable()
		{
			Instance = null;
		}

		/// <summary>
		/// The completed-sector count and the count already shown are stored under separate tags in
		/// permanent.es2, apart from the per-game files written by Save.
		/// </summary>
		public static int LoadCompletedSectorCount() {return SolretorES2.LoadOrDefault<int>(CSC_SAVE_PATH);}
		public static void SaveCompletedSectorCount(int csc) {ES2.Save(csc, CSC_SAVE_PATH);}

		public static int LoadCompletedSectorCountShown() {return SolretorES2.LoadOrDefault<int>(CSC_SHOWN_SAVE_PATH);}
		public static void SaveCompletedSectorCountShown(int cscShown) {ES2.Save(cscShown, CSC_SHOWN_SAVE_PATH);}
	}
}
