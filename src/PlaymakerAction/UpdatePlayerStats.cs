/*
 * Adds battle, ship kill, module and planet counts to the running stats of the Me player's data
 * when its state is entered, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;


namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class UpdatePlayerStats : FsmStateAction
    {
        /// <summary>
        /// Each counter defaults to None and is skipped while None; set values, negative ones
        /// included, are added as given.
        /// </summary>
        public FsmInt addBattleSurvived = new FsmInt { UseVariable = true };
        public FsmInt addShipsDestroyed = new FsmInt { UseVariable = true };
        public FsmInt addModulesFound = new FsmInt { UseVariable = true };
        public FsmInt addPlanetsVisited = new FsmInt { UseVariable = true };

        public override void OnEnter()
        {
            // Finish comes first, so the action ends even when no player data exists.
            Finish();

            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (pd == null)
                return;

            if (!addBattleSurvived.IsNone)
            {
                pd.battlesSurvived += addBattleSurvived.Value;
            }
            
            if (!addShipsDestroyed.IsNone)
            {
                pd.shipsDestroyed += addShipsDestroyed.Value;
            }
            
            if (!addModulesFound.IsNone)
            {
                pd.modulesFound += addModulesFound.Value;
            }
            
            if (!addPlanetsVisited.IsNone)
            {
                pd.planetsVisited += addPlanetsVisited.Value;
            }
        }
    }

}
