/*
 * Fires a crew member's hand weapon by spawning damage dealer objects at the barrel tip. ShootAt
 * either fires the whole magazine at once or fires one shot and queues the rest, which Update
 * releases every shotInterval seconds. Each spawn restarts the muzzle flash timer and raises a
 * live-dealer count, which HandleDamageDealerDone lowers again. ShotInProgress combines the queue
 * and that count. Save and Load persist the shot state, and Link recounts dealers from the
 * children.
 */
using System.Linq;
using UnityEngine;

namespace SOLRETOR
{
    public class HandWeapon : MonoBehaviourExtended, IHasDisplayNameLocalized, IPrimaryLoadSave, IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        public const string TAG = "Hand weapon";
        [Localized]
        public string displayName;
        [TextArea]
        [Localized]
        public string description;
        public Sprite icon;
        public HandWeaponDamageDealer damageDealerPrefab;
        [Tooltip("If set then instantiated damageDealerPrefab crewDmg, shipDmg, moduleDmg, moduleDmgChance and doorDmg are overridden")]
        public bool overrideDamage;
        public HandWeaponDamageDealer.Damage damage;
        [Tooltip("If >0 then damage dealer lifetime is overridden to this value")]
        public float overrideLifetime;
        public float farthestAttackDistance = 1.5f;
        public Transform barrelTip;
        public GameObject muzzleFlash;
        [Tooltip("Seconds to reload this weapon. Reloading usually starts right after all damage dealers have destroyed themselves")]
        public float reloadInterval;
        [Tooltip("Seconds between shots")]
        public float shotInterval;
        [Tooltip("Shot count per one reload. If shotInterval is 0 then the whole magazine is shot out instantly")]
        public int magazineSize = 1;
        [Tooltip("Accuracy level of this hand weapon. Use 5 for the least accurate and 25 for the most accurate. Crew Handweapon skill is added to this before converting it to an angle")]
        [Range(0, 30)]
        public int accuracy;
        private int shotsToMake;
        private float shotTimer;
        private float muzzleFlashTimer;
        private int activeDamageDealerCount;
        private GameObject targetGo;

        public string DisplayNameLocalized
        {
            get { return TT(displayName); }
        }

        public Crewmember Holder
        {
            get { return GetCachedComponentInParent<Crewmember>(); }
        }

        private AudioSource AudioSource
        {
            get { return GetCachedComponent<AudioSource>(); }
        }

        public bool HasActiveDamageDealers
        {
            get { return activeDamageDealerCount > 0; }
        }

        HandWeaponDamageDealer CreateDamageDealer(GameObject targetGo)
        {
            var shotSpreadAngle = WorldRules.HandWeaponSkillEffects.GetShotSpreadAngle(this);
            // The dealer is parented to barrelTip and turned by half a random value in
            // ±shotSpreadAngle, so a 10 degree spread keeps the shot within 5 degrees of the
            // barrel.
            var go = Instantiate(damageDealerPrefab.gameObject, barrelTip.position, Quaternion.Euler(0, 0, 
                barrelTip.rotation.eulerAngles.z + 0.5f * SolretorRandom.Range(-shotSpreadAngle, shotSpreadAngle)),
                barrelTip);
            var dd = go.GetComponent<HandWeaponDamageDealer>();
            if (dd != null)
            {
                if (overrideDamage)
                    dd.damage.CopyValuesFrom(damage);
                if (overrideLifetime > 0)
                    dd.lifetime = overrideLifetime;
                dd.SetInitialCondition(this, targetGo);
            }
            if (muzzleFlash != null)
            {
                muzzleFlash.SetActive(true);
                // Every spawn restarts the timer, so a burst keeps the flash on until
                // muzzleFlashLifetime after its last shot.
                muzzleFlashTimer = muzzleFlashLifetime;
            }
            // Must be matched by HandleDamageDealerDone before HasActiveDamageDealers and
            // ShotInProgress can turn false.
            activeDamageDealerCount++;

            return dd;
        }

        public float muzzleFlashLifetime = 0.1f;

        private bool IsSequential { get { return shotInterval > 0; } }

        public bool ShootAt(GameObject targetGo)
        {
            this.targetGo = targetGo;
            // Sequential mode fires now and leaves magazineSize - 1 shots to Update; a magazine of
            // 3 at 0.2 seconds fires at about 0, 0.2 and 0.4 seconds. Otherwise at least one
            // dealer spawns, all in this frame, with one sound and one animation for the whole
            // volley.
            if (IsSequential)
            {
                CreateDamageDealer(targetGo);
                shotsToMake = magazineSize - 1;
                shotTimer = shotInterval;
            }
            else
            {
                for (int i = 0; i < Mathf.Max(1, magazineSize); i++)
                {
                    CreateDamageDealer(targetGo);
                }
            }
            var a = AudioSource;
            if (a != null)
            {
                a.Play();
            }

            var h = Holder;
            if (h != null)
            {
                h.TriggerShootAnim();
            }
            return true; // cannot actually check if anything was hit
        }

        public void CancelShooting()
        {
            // Only drops queued shots; dealers already spawned keep running and stay counted.
            shotsToMake = 0;
            shotTimer = 0;
        }

        public bool dontLocalizeHint;
        public bool DontLocalizeHint { get { return dontLocalizeHint; } }

        public bool IsSaveable { get { return isSaveable; } }
        [SerializeField]
        private bool isSaveable = true;
        [HideInInspector]
        public int savegamePrefabId;
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        public int SavegameInstanceId { get; private set; }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Hashes the object name and clears the sign bit, so the id is never negative.
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        private void Awake()
        {
            // Each instance takes the next value of a shared counter; Load replaces it when the
            // save has an id tag.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
        }

        void Start()
        {
            UpdateMuzzleFlash();
        }

        private void UpdateMuzzleFlash()
        {
            // Only switches the flash off. At Start the timer is 0, so a flash object left active
            // is hidden at once.
            if (muzzleFlash != null && muzzleFlashTimer <= 0 && muzzleFlash.activeSelf)
            {
                muzzleFlash.SetActive(false);
            }
        }

        void Update()
        {
            if (shotsToMake > 0)
            {
                // The check comes before the decrement, so each queued shot waits until the timer
                // has dropped to zero or below.
                if (shotTimer <= 0)
                {
                    CreateDamageDealer(targetGo);
                    var a = AudioSource;
                    if (a != null)
                    {
                        a.Play();
                    }
                    var h = Holder;
                    if (h != null)
                    {
                        h.TriggerShootAnim();
                    }
                    shotsToMake--;
                    shotTimer = shotInterval;
                }
                shotTimer -= Time.deltaTime;
            }

            UpdateMuzzleFlash();

            // Goes below zero between shots; only its sign is checked.
            muzzleFlashTimer -= Time.deltaTime;
        }

        public void HandleDamageDealerDone(HandWeaponDamageDealer dd)
        {
            activeDamageDealerCount--;
        }

        /// <summary>
        /// This is true if shots are queued or damage dealers are active
        /// </summary>
        public bool ShotInProgress
        {
            get
            {
                // Queued shots exist only in sequential mode, so otherwise only live dealers
                // count.
                return IsSequential ? shotsToMake > 0 || activeDamageDealerCount > 0 : activeDamageDealerCount > 0;
            }
        }

        public bool Save(string filePrefix)
        {
            // Writes nothing and returns false when isSaveable is off.
            if (!IsSaveable)
                return false;

            using (var w = SavegameManager.CreateWriter(filePrefix))
            {
                w.Write(SavegameInstanceId, "id");
                w.Write(shotsToMake, "shotsToMake");
                w.Write(shotTimer, "shotTimer");
                w.Write(muzzleFlashTimer, "muzzleFlashTimer");
                w.Write(activeDamageDealerCount, "activeDamageDealerCount");
                SavegameManager.Save(filePrefix, w, gameObject);
            }

            return true;
        }

        public void Load(string filePrefix)
        {
            using (var r = SavegameManager.CreateReader(filePrefix))
            {
                if (r.TagExists("id"))
                    SavegameInstanceId = r.Read<int>("id");
                shotsToMake = r.Read<int>("shotsToMake");
                shotTimer = r.Read<float>("shotTimer");
                muzzleFlashTimer = r.Read<float>("muzzleFlashTimer");
                activeDamageDealerCount = r.Read<int>("activeDamageDealerCount");

                SavegameManager.LoadSecondaryComponents(r, gameObject);
            }
        }

        public void Link()
        {
            SavegameManager.LinkSecondaryComponents(gameObject);
            // Replaces the saved count with the dealer components actually under this object, so
            // it matches the dealers that will later report done.
            activeDamageDealerCount = GetComponentsInChildren<HandWeaponDamageDealer>().Length;
        }
    }
}
