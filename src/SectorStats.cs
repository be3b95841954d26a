/*
 * Tracks time spent and the player's counters at a reference point for the current sector. Reset
 * stores the local player's current distance, battles, kills, modules, planets and reputation as
 * start values. Update adds unscaled frame time to realTimePassed. Save and Load persist these
 * fields under matching tags, and Instance points at the enabled component.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class SectorStats : MonoBehaviour, IPrimaryLoadSave, IHasSavegamePrefabId
	{
		public static SectorStats Instance {get; private set;}

		public float realTimePassed;
		public float startDistanceTravelled;
		public int startBattlesSurvived;
		public int startShipsDestroyed;
		public int startModulesFound;
		public int startPlanetsVisited;
		public int startRepPoints;
		[HideInInspector] public int savegamePrefabId;

		public bool IsSaveable {get{return true;}}
		public int SavegamePrefabId {get{return savegamePrefabId;}}
		/// <summary>
		/// Always 0, unlike Sector, which numbers its instances.
		/// </summary>
		public int SavegameInstanceId {get{return 0;}}

		[ContextMenu("Regen SavegamePrefabId")]
		void RegenSavegamePrefabId() {savegamePrefabId = name.GetHashCode() & int.MaxValue;}

		void Update()
		{
			// Unscaled time keeps counting while Time.timeScale is 0.
			realTimePassed += Time.unscaledDeltaTime;
		}

		public void Reset()
		{
			// If no player data is found, every start value becomes 0.
			var player = PerFrameCache.FindPlayerData(Ownership.Owner.Me);

			realTimePassed = 0;
			startDistanceTravelled = player != null ? player.distanceTravelled : 0;
			startBattlesSurvived = player != null ? player.battlesSurvived : 0;
			startShipsDestroyed = player != null ? player.shipsDestroyed : 0;
			startModulesFound = player != null ? player.modulesFound : 0;
			startPlanetsVisited = player != null ? player.planetsVisited : 0;
			startRepPoints = player != null ? player.RepPoints : 0;
		}

		public bool Save(string filePrefix)
		{
			if (!IsSaveable)
				return false;

			using (var writer = SavegameManager.CreateWriter(filePrefix))
			{
				writer.Write(realTimePassed, "realTimePassed");
				writer.Write(startDistanceTravelled, "startDistanceTravelled");
				writer.Write(startBattlesSurvived, "startBattlesSurvived");
				writer.Write(startShipsDestroyed, "startShipsDestroyed");
				writer.Write(startModulesFound, "startModulesFound");
				writer.Write(startPlanetsVisited, "startPlanetsVisited");
				writer.Write(startRepPoints, "startRepPoints");

				SavegameManager.Save(filePrefix, writer, gameObject);
			}
			return true;
		}

		public void Load(string filePrefix)
		{
			using (var reader = SavegameManager.CreateReader(filePrefix))
			{
				// Each tag is read without a TagExists check, so the file must hold all seven tags
				// that Save writes.
				realTimePassed = reader.Read<float>("realTimePassed");
				startDistanceTravelled = reader.Read<float>("startDistanceTravelled");
				startBattlesSurvived = reader.Read<int>("startBattlesSurvived");
				startShipsDestroyed = reader.Read<int>("startShipsDestroyed");
				startModulesFound = reader.Read<int>("startModulesFound");
				startPlanetsVisited = reader.Read<int>("startPlanetsVisited");
				startRepPoints = reader.Read<int>("startRepPoints");
			}
		}

		/// <summary>
		/// There is nothing to resolve after loading; the method exists to fulfil IPrimaryLoadSave.
		/// </summary>
		public void Link()
		{
		}

		void OnEnable()
		{
			Instance = this;
		}

		void OnDisable()
		{
			Instance = null;
		}
	}
}
