/*
 * Instantiates the ship prefab under the PlayerDatas object (or at the scene root when there is
 * none), assigns it to the local player and, when the name field is set, overwrites its display
 * name. Finish is called first, but the rest of OnEnter still runs in the same call.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Spawns player mothership")]
    public class SpawnPlayerMothership : FsmStateAction
    {
        [RequiredField, CheckForComponent(typeof(Ship))]
        public FsmGameObject shipPrefab;
        /// <summary>
        /// Starts as an unbound variable slot, so IsNone stays true and the prefab's name is kept
        /// unless a variable is picked.
        /// </summary>
        public FsmString setDisplayName = new FsmString
        {
            UseVariable = true,
        };

        public override void OnEnter()
        {
            Finish();
            // Could use Mothership.Instance but if there is another clone I don't want to use that.
            var ship = GameObject.Instantiate(shipPrefab.Value, (PlayerDatas.Instance == null) ? null : PlayerDatas.Instance.transform).
                GetComponent<Ship>();
            ship.Ownership.SetOwner(Ownership.Owner.Me);
            if (!setDisplayName.IsNone)
                ship.displayName = setDisplayName.Value;
        }
    }
}
