/*
 * Self-destroying explosion effect. Start schedules destruction after destroyDelay and shows
 * damageSpotVisuals only when all four points around the explosion overlap a collider on
 * raycastMask. InstantiateExplosion uses the spawner's rotation for directional prefabs and a
 * random z rotation otherwise.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class Explosion : MonoBehaviour
	{
		[Tooltip("If set then explosion gets it's rotation from parent, otherwise its rotation is randomized on spawn")]
		public bool directional = false;
		public GameObject damageSpotVisuals;
		public LayerMask raycastMask;
		[Tooltip("Time until explosion GO destroys itself")]
		public float destroyDelay = 2.0f;
		[Tooltip("If set then damageSpotVisuals is spawned too together with this explosion. It will only happen if the explosion is fully on raycastMask area (4 sample points are checked)")]
		public bool createDamageSpot = true;
		public float damageSpotRadius = 1;

		void Start()
		{
			GameObject.Destroy(gameObject, destroyDelay);

			if (damageSpotVisuals != null)
			{
				// The spot is hidden when creation is disabled or any sample point misses.
				bool createDmgSpot = createDamageSpot && AllRaycastsHit();
				damageSpotVisuals.SetActive(createDmgSpot);
			}
		}

		private bool AllRaycastsHit()
		{
			// HACK: don't know why but 1 raycast doesn't work on all occasions (I assume it might because of damage spot collider) => need extensive cover to be safe
			if (Physics2D.OverlapPointNonAlloc(transform.position + new Vector3(0, damageSpotRadius, 0), SolretorShared.Colliders1, raycastMask.value) <= 0) { return false; }
			// The four samples sit damageSpotRadius up, down, right and left; e.g. radius 1 at
			// (5,5) checks (5,6), (5,4), (6,5) and (4,5). Only the hit count in the shared buffer
			// matters.
			if (Physics2D.OverlapPointNonAlloc(transform.position + new Vector3(0, -damageSpotRadius, 0), SolretorShared.Colliders1, raycastMask.value) <= 0) { return false; }
			if (Physics2D.OverlapPointNonAlloc(transform.position + new Vector3(damageSpotRadius, 0, 0), SolretorShared.Colliders1, raycastMask.value) <= 0) { return false; }
			if (Physics2D.OverlapPointNonAlloc(transform.position + new Vector3(-damageSpotRadius, 0, 0), SolretorShared.Colliders1, raycastMask.value) <= 0) { return false; }
			return true;
		}

		public static GameObject InstantiateExplosion(GameObject expPrefab, Transform spawner, Transform setParent)
		{
			return InstantiateExplosion(expPrefab, spawner.position, spawner.rotation, setParent);
		}

		public static GameObject InstantiateExplosion(GameObject expPrefab, Vector3 spawnerPos, Quaternion spawnerRot, Transform setParent)
		{
			Explosion exp = expPrefab.GetComponent<Explosion>();
			// A prefab without an Explosion component is treated as non-directional.
			bool directional = exp != null && exp.directional;
			Quaternion explosionRot = directional ? spawnerRot : Quaternion.Euler(0, 0, SolretorRandom.Range(0f, 360f));
			// setParent's cached child-component lookups are reset before the new child is added
			// under it.
			MonoBehaviourExtended.ResetCachedChildComponents(setParent);
			return GameObject.Instantiate(expPrefab, spawnerPos, explosionRot, setParent);
		}
	}
}
