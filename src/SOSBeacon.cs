/*
 * Counts down a random delay and then spawns an SOS point of interest a fixed distance from the
 * player fleet in a random direction, after which the beacon destroys itself. On() creates a
 * beacon unless world rules disable SOS, Off() removes it, and the static Instance tracks
 * whichever beacon is enabled. The countdown advances only while SolretorShared.eventLockHolder is
 * empty, so time spent inside an event does not count.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class SOSBeacon : MonoBehaviour
    {
        public static SOSBeacon Instance { get; private set; }

        [Tooltip("How long in seconds will player have to wait until SOS event happens")]
        public ProbabilityDistribution waitTime = new ProbabilityDistribution(5f);
        [Tooltip("How far in starmap from player fleet the SOS POI will be spawned. It will be positioned in random direction from player fleet")]
        public float spawnDistanceFromPlayer = 5f;
        private float chosenWaitTime;
        private float timer;

        /// <summary>
        /// Parents the beacon to the fleet so it follows the fleet, then draws the delay once, so
        /// later changes to waitTime do not affect a running beacon.
        /// </summary>
        private void Start()
        {
            var pf = PlayerFleet.Instance;
            if (pf != null)
            {
                transform.parent = pf.transform;
                transform.localPosition = Vector3.zero;
                transform.localScale = Vector3.one;
            }

            chosenWaitTime = waitTime.GetRandomFloat();
            timer = 0f;
        }

        private void Update()
        {
            if (timer > chosenWaitTime)
            {
                var pf = PlayerFleet.Instance;
                var sector = Sector.Instance;
                if (pf != null && sector != null)
                {
                    var sosPoiPrefab = GameObjectPool.TakeRandomPrefab<GameObject>(sector.sosPoiPrefabOrPool);
                    if (sosPoiPrefab != null && pf != null)
                    {
                        var playerPos = (Vector2)pf.transform.position;
                        // The direction is a random unit vector at any angle around the fleet.
                        var angle = Random.value * 2f * Mathf.PI;
                        var directionFromPlayer = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                        // For example, with spawnDistanceFromPlayer 5 and an angle of half pi, the
                        // direction is (0, 1), so the POI lands 5 units above the fleet.
                        var spawnPos = playerPos + directionFromPlayer * spawnDistanceFromPlayer;

                        // The POI's parent is the fleet's parent, so the POI stays fixed in the
                        // starmap instead of moving with the fleet.
                        Instantiate(sosPoiPrefab, spawnPos, Quaternion.identity, pf.transform.parent);

                        var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                        if (pd != null)
                            pd.sosUseCount++;
                    }
                }

                // This runs whether or not a POI was spawned, so a missing prefab, fleet or sector
                // ends the beacon without an SOS.
                Destroy(gameObject);
            }

            if (SolretorShared.eventLockHolder == null)
                timer += Time.deltaTime;
        }

        /// <summary>
        /// Returns false only when SOS is disabled; otherwise it returns true and creates a beacon
        /// only when none is enabled.
        /// </summary>
        public static bool On()
        {
            if (WorldRules.Impermanent.sosDisabled)
                return false;

            if (Instance == null)
                SOLRETOR.PlaymakerAction.CreateIfNeeded.Do<SOSBeacon>(WorldRules.SosBeaconPrefab);
            return true;
        }

        public static void Off()
        {
            if (Instance != null)
                Destroy(Instance.gameObject);
        }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }
    }
}
