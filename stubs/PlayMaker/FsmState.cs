// Stand-in for PlayMaker (HutongGames.PlayMaker): FsmState (a state's actions and transitions) and FsmTransition.
using System.Linq;

namespace HutongGames.PlayMaker
{
    /// <summary>On an event of EventName, the FSM goes to the state named ToState.</summary>
    public class FsmTransition
    {
        public FsmEvent FsmEvent { get; set; }
        public string ToState { get; set; }
        public string EventName => FsmEvent == null ? string.Empty : FsmEvent.Name;
    }

    public class FsmState
    {
        public string Name { get; }
        public Fsm Fsm { get; }
        public FsmStateAction[] Actions { get; }
        public FsmTransition[] Transitions { get; private set; } = new FsmTransition[0];

        public FsmState(Fsm fsm, string name, FsmStateAction[] actions)
        {
            Fsm = fsm;
            Name = name;
            Actions = actions ?? new FsmStateAction[0];
            foreach (FsmStateAction action in Actions) action.Init(this);
        }

        /// <summary>Adds "on eventName go to toState" and answers this state, so calls can be chained.</summary>
        public FsmState AddTransition(string eventName, string toState)
        {
            Transitions = Transitions.Append(new FsmTransition { FsmEvent = FsmEvent.GetFsmEvent(eventName), ToState = toState }).ToArray();
            return this;
        }

        internal bool Finished => Actions.All(a => !a.Enabled || a.Finished);

        public override string ToString() => Name;
    }
}
