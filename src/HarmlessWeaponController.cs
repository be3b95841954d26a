/*
 * Keeps a weapon module aimed at a fixed object. Every frame, the module's weapon is retargeted to
 * fixedTarget's position whenever the two differ, so a moving target is followed. Instance points
 * at the last enabled controller and is cleared only by that same controller.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    [RequireComponent(typeof(WeaponModule))]
    public class HarmlessWeaponController : MonoBehaviourExtended
    {
        public GameObject fixedTarget;

        public static HarmlessWeaponController Instance { get; private set; }

        private ShipModule Module
        {
            get { return GetCachedComponent<ShipModule>(); }
        }

        void Update()
        {
            var m = Module;
            var w = m != null ? m.Weapon : null;
            if (w == null)
                return;
            if (w.TargetPos != fixedTarget.transform.position)
            {
                w.SetTarget(fixedTarget.transform.position);
            }
        }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
