/*
 * Fills the progress screen's text fields once on enter, using the local player's data and the
 * current sector's localized name. Without player data nothing is written, and the texts keep
 * whatever they showed before.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class ProgressPanel : FsmStateAction
    {
        public Text sectorName;

        public Text playtime;
        public Text battlesSurvived;
        public Text shipsDestroyed;
        public Text modulesFound;
        public Text planetsVisited;
        public Text fatePoints;

        public override void OnEnter()
        {
            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (pd == null) return;

            var sec = Sector.Instance;
            // With no current sector, the name field is cleared rather than left as it was.
            sectorName.text = sec != null ? sec.DisplayNameLocalized : string.Empty;
            // realTimePassed is divided by 60 and rounded. For example, 170 becomes 2.83 and shows
            // as 3 followed by the localized word for minutes.
            playtime.text = Mathf.RoundToInt(pd.realTimePassed / 60).ToString() + " " + Localization.TT("minutes");
        
            battlesSurvived.text = pd.battlesSurvived.ToString();
            shipsDestroyed.text = pd.shipsDestroyed.ToString();
            modulesFound.text = pd.modulesFound.ToString();
            planetsVisited.text = pd.planetsVisited.ToString();
            fatePoints.text = pd.RepPoints.ToString();
        }
    }
}
