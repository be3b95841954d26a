/*
 * Shows a damage token's marked state and a repair progress bar with the seconds left, refreshed
 * on Start and every LateUpdate. Repair time combines all crewed repair spots as parallel workers,
 * and the bar fills relative to the longest remaining time seen since repairs started.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class DamageTokenStatusVisualizers : MonoBehaviourExtended
    {
        public GameObject markedGroup;
        public GameObject repairGroup;
        public SpriteRenderer repairBarRenderer;
        public TextMesh repairBarText;

        DamageToken DamageToken => this.GetCachedComponentInParent<DamageToken>();

        void Start()
        {
            UpdateData();
        }

        void LateUpdate()
        {
            UpdateData();
        }

        private float repairTimeWhenItStarted;

        void UpdateData()
        {
            var dt = DamageToken;
            if (dt == null)
            {
                return;
            }

            // Resets rotation so the bar and text stay upright despite the token's random spawn
            // rotation.
            transform.rotation = Quaternion.identity;

            ModuleStatusVisualizers.VisualizeByActivating(markedGroup, dt.isMarked);

            float repairTime = dt.isPermanent ? Mathf.Infinity : GetCombinedRepairTime(dt, dt.damage);
            // Infinite time (permanent token or no crew) or zero time hides the bar.
            bool needsRepairing = !float.IsInfinity(repairTime) && repairTime > 0;

            if (repairGroup.activeSelf != needsRepairing)
            {
                repairGroup.SetActive(needsRepairing);

                if (needsRepairing)
                {
                    repairTimeWhenItStarted = repairTime;
                }
            }

            if (needsRepairing)
            {
                if (repairTimeWhenItStarted < repairTime)
                {
                    // If remaining time grows, for example after more damage, the reference grows
                    // too, so the fill never exceeds 1.
                    repairTimeWhenItStarted = repairTime;
                }

                // With a start time of 10 s and 4 s left, the bar is 0.6 full.
                float pct = 1 - Mathf.Clamp01(repairTime / repairTimeWhenItStarted);
                repairBarRenderer.size = new Vector2(pct, repairBarRenderer.size.y);
                repairBarText.text = ((int)repairTime).ToString();
            }
        }

        static float GetCombinedRepairTime(IRepairable dt, float damage)
        {
            float repairSpeed = 0;
            foreach (CrewAssignmentSpot spot in dt.RepairSpots)
            {
                if (spot.assignedCrewmember != null)
                {
                    float tpp = dt.RepairTimePerPoint(spot.assignedCrewmember);
                    float timeToDmgZero = tpp * (damage - dt.OnePointRepairProgress);

                    if (timeToDmgZero == 0)
                    {
                        return 0;
                    }

                    // Rates add like parallel workers: 4 s and 12 s give 0.25 + 0.083 per second,
                    // about 3 s combined. With no crewed spot the sum stays 0 and 1/0 yields
                    // infinity.
                    repairSpeed += 1 / timeToDmgZero;
                }
            }

            return 1 / repairSpeed;
        }
    }
}
