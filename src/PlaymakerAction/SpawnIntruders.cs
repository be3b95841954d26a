/*
 * Puts intruder crew directly aboard the target owner's flagship at positions from a chosen task
 * area, then raises doneEvent. OnEnter picks the spawn points, opens the player's internal view
 * and spawns the crew. The done event and Finish follow on the next update, or happen immediately
 * when no flagship is found. The intruders get the owner opposite to the ship's owner.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI"), Tooltip("Spawns intruders directly to target ship")]
    public class SpawnIntruders : FsmStateAction
    {
        [Tooltip("Who gets the intruders")]
        [ObjectType(typeof(Ownership.Owner))]
        public FsmEnum target;
        [Tooltip("How many intruders to spawn")]
        public FsmInt count;
        public FsmGameObject intruderPrefabPool;
        [ObjectType(typeof(Ship.TaskArea))]
        public FsmEnum crewSpawnArea;
        public FsmEvent doneEvent;

        public override void OnEnter()
        {
            var owner = (Ownership.Owner)target.Value;
            Ship ship = PerFrameCache.FindFlagship(owner);
            if (ship == null)
            {
                // Skip gracefully and move on.
                Fsm.Event(doneEvent);
                Finish();
                return;
            }

            // Get potential spawn positions.
            var area = (Ship.TaskArea)crewSpawnArea.Value;
            List<Transform> spawnPositions = ship.GetTaskAreas(area);

            // Falls back to the ship's own transform as the only spawn point, so every intruder
            // then shares the ship center.
            if (spawnPositions.Count <= 0)
            {
                Debug.LogError("Ship " + ship + " doesn't have " + area + 
                    " positions prepared! Enemies will spawn at ship center");
                spawnPositions.Add(ship.transform);
            }

            // Create enough actual spawn positions 
            // (multiple intruders may share one position).
            var usableSpawnTransforms = new List<Transform>(count.Value);
            spawnPositions.Shuffle();
            // Example: 3 positions and a count of 5 take all 3 shuffled positions first, and the
            // loop below adds 2 more drawn at random from those 3.
            int foundCount = Mathf.Min(spawnPositions.Count, count.Value);
            usableSpawnTransforms.AddRange(spawnPositions.GetRange(0, foundCount));
            if (foundCount < count.Value)
            {
                Debug.LogError("Ship " + ship + " doesn't have ENOUGH " + area +
                    " positions prepared! Some intruders will share a spawn position");
            }
            // Extra slots repeat positions already chosen, so no position outside the shuffled
            // subset is used.
            for (; foundCount < count.Value; foundCount++)
                usableSpawnTransforms.Add(usableSpawnTransforms.RandomElement());

            var playerPanel = SOLRETOR.UI.PlayerPanel.Instance;
            if (playerPanel != null)
                playerPanel.OpenInternalView();

            SpawnIntruderCrew(ship, usableSpawnTransforms, intruderPrefabPool.Value);
        }

        /// <summary>
        /// Spawning happens in OnEnter, and the done event is raised on the first update after it.
        /// </summary>
        public override void OnUpdate()
        {
            Fsm.Event(doneEvent);
            Finish();
        }

        static void SpawnIntruderCrew(Ship playerShip, List<Transform> spawnAreas, UnityEngine.GameObject intruderPrefabPool)
        {
            var intruderOwner = Ownership.GetOpposite(playerShip.Ownership.GetOwner());

            for (int i = 0; i < spawnAreas.Count; i++)
            {
                // When the pool gives no prefab that slot is skipped, so fewer intruders than
                // requested can appear.
                var someIntruderProto = GameObjectPool.TakeRandomPrefab<Crewmember>(intruderPrefabPool);
                if (someIntruderProto == null)
                    continue;

                // Each intruder is placed at its slot's position with unit scale, given the
                // opposite owner and the Intruder role, then activated, set to not idle, and sent
                // to EnterPod.
                var newCrewmember = GameObject.Instantiate(someIntruderProto);
                newCrewmember.transform.position = spawnAreas[i].position;
                newCrewmember.transform.localScale = Vector3.one;
                newCrewmember.Ownership.SetOwner(intruderOwner);
                newCrewmember.role = Crewmember.Role.Intruder;
                newCrewmember.gameObject.SetActive(true); // Hack: Make sure AI Awake() happens (not inactive ship).
                newCrewmember.Idle(false);
                newCrewmember.EnterPod();
            }
        }
    }
}
