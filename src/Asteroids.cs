/*
 * Sets up an asteroid when it is enabled: it is turned to point away from a Star-tagged transform
 * found through its parents, or given a random rotation when its direct parent is a Star. It can
 * also tint its child sprites with the current sector's colour. It writes and reads its instance
 * id and transform through the savegame system.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class Asteroids : MonoBehaviour, IPrimaryLoadSave, IHasSavegamePrefabId
	{
		[SerializeField]
		bool isSaveable = true;
		public bool useSectorColorTint;
		[HideInInspector]
		public int savegamePrefabId;

		public bool IsSaveable { get { return isSaveable; } }
		public int SavegamePrefabId { get { return savegamePrefabId; } }
		public int SavegameInstanceId { get; private set; }

		#region Unity messages 

		[ContextMenu("Regen SavegamePrefabId")]
		void RegenSavegamePrefabId()
		{
			// Masking the sign bit keeps the id derived from the object name non-negative.
			savegamePrefabId = name.GetHashCode() & 0x7fffffff;
		}

		void Awake()
		{
			// Each instance takes the next value of a shared counter when it awakes; Load may
			// replace it with the saved id.
			SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
		}

		void OnEnable()
		{
			OrientItself();

			if (useSectorColorTint && Sector.Instance != null)
			{
				foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
				{
					sprite.color = Sector.Instance.colorTint;
				}
			}
		}

		void OrientItself()
		{
			if (transform.parent != null && transform.parent.CompareTag("Star"))
			{
				transform.rotation = Quaternion.Euler(0, 0, SolretorRandom.Range(0, 360f));
			}
			else
			{
				var star = TransformUtil.FindUpwards(transform, t => t.CompareTag("Star"));
				if (star != null)
				{
					var dir = (transform.position - star.position).normalized;
					var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
					transform.rotation = Quaternion.Euler(0, 0, angle);
				}
			}
		}

		#endregion

		#region Load/Save 

		public bool Save(string filePrefix)
		{
			if (!IsSaveable)
				return false;

			using (var writer = SavegameManager.CreateWriter(filePrefix))
			{
				writer.Write(SavegameInstanceId, "id");
				writer.Write(transform, "transform");

				SavegameManager.Save(filePrefix, writer, gameObject);
			}

			return true;
		}

		public void Load(string filePrefix)
		{
			using (var reader = SavegameManager.CreateReader(filePrefix))
			{
				// A save without an id tag keeps the id assigned in Awake.
				if (reader.TagExists("id"))
					SavegameInstanceId = reader.Read<int>("id");

				reader.ReadComponent("transform", gameObject);
			}
		}

		public void Link() { }

		#endregion
	}
}
