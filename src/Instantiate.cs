using UnityEngine;

namespace SOLRETOR
{
	/// <summary>
	/// Creates one instance of its prefab (or of a prefab taken from the pool it holds) as its child
	/// on Start. Disabled before Start, it creates nothing, as when a savegame rebuilt the child.
	/// </summary>
	public class Instantiate : MonoBehaviour
	{
		public GameObject prefab;
		/// <summary>
		/// Set when the created child is saved with the game and so is rebuilt by a load.
		/// </summary>
		public bool isSaveable = true;

		public GameObject Instance { get; private set; }

		void Start()
		{
			if (Instance == null)
			{
				DoInstantiate();
			}
		}

		public void DoInstantiate()
		{
			DoDestroy();
			var chosen = GameObjectPool.TakeRandomPrefab(prefab);
			if (chosen != null)
			{
				Instance = Instantiate(chosen, transform);
				Instance.name = chosen.name;
			}
		}

		public void DoDestroy()
		{
			if (Instance != null)
			{
				Destroy(Instance);
			}
			Instance = null;
		}
	}
}
