/*
 * On enter, starts the player fleet flying toward a GameObject or point. Each update then checks
 * whether the flight is over, sending targetReached and finishing when it is. Meanwhile it now and
 * then posts a random localized line from a string pool to the starmap log.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class PlayerFleetMove : FsmStateAction
    {
        public FsmVector3 target;
        public FsmGameObject targetGo;

        [ObjectType(typeof(StringPool))]
        [Localized]
        public FsmObject logLinesPool;
        public FsmFloat logLineChance;
        public FsmEvent targetReached;

        PlayerFleet ss;
        float timer;

        public override void OnEnter()
        {
            ss = PlayerFleet.Instance;

            if (ss == null) { Finish(); return; }

            ss.FlyTo(targetGo.Value, target.Value);
        }

        public override void OnUpdate()
        {
            if (!ss.IsCurrentlyFlying)
            {
                Fsm.Event(targetReached);
                Finish();
            }

            // The threshold grows with the time since the last attempt. For example, logLineChance
            // 50 and timer 2 s give 50 / 1000 * 2 = 0.1.
            bool tryToLog = SolretorRandom.value < logLineChance.Value / 1000 * timer;
            if (tryToLog)
            {
                string l = Localization.TT(Pool<string>.TakeRandomItem(logLinesPool.Value as StringPool));
                if (!string.IsNullOrEmpty(l))
                {
                    StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Normal, l);
                }

                // The timer is reset after every attempt, even when the picked line was empty and
                // nothing was logged.
                timer = 0;
            }

            timer += UnityEngine.Time.deltaTime;
        }
    }
}
