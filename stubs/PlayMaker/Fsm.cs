// Stand-in for PlayMaker (HutongGames.PlayMaker): Fsm, the state machine that runs a PlayMakerFSM's states.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// The states, variables and running state of one FSM. Built in code:
    /// <c>fsm.AddState("name", actions...).AddTransition("EVENT", "other state")</c>, <c>fsm.StartState = "name"</c>.
    /// Start() enters the start state. An event follows the active state's transition for it, else a global
    /// transition, and the state left gets OnExit, the state entered OnEnter. A state whose actions have all
    /// finished sends FINISHED; with no transitions at all it finishes the FSM instead.
    /// </summary>
    public class Fsm
    {
        const int MaxLoops = 1000;

        // What runs is not copied when the owner is instantiated: a copy starts afresh, as in the engine.
        [NonSerialized] FsmState pending;
        [NonSerialized] bool busy;
        [NonSerialized] bool stateDone;

        public Fsm(PlayMakerFSM owner) { FsmComponent = owner; }

        public PlayMakerFSM FsmComponent { get; }
        public MonoBehaviour Owner => FsmComponent;
        public GameObject GameObject => FsmComponent == null ? null : FsmComponent.gameObject;
        public string Name { get; set; } = "FSM";
        public FsmVariables Variables { get; } = new FsmVariables();

        public FsmState[] States { get; private set; } = new FsmState[0];
        public string StartState { get; set; }

        [field: NonSerialized] public FsmState ActiveState { get; private set; }
        [field: NonSerialized] public FsmState PreviousActiveState { get; private set; }
        public string ActiveStateName => ActiveState == null ? string.Empty : ActiveState.Name;
        [field: NonSerialized] public bool Started { get; private set; }
        [field: NonSerialized] public bool Finished { get; private set; }
        public bool Active => Started && !Finished && FsmComponent != null && FsmComponent.isActiveAndEnabled;

        /// <summary>Adds a state holding these actions (the first state added is the start state unless StartState is set).</summary>
        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            FsmState state = new FsmState(this, name, actions);
            States = States.Append(state).ToArray();
            if (StartState == null) StartState = name;
            return state;
        }

        public FsmState GetState(string name) => States.FirstOrDefault(s => s.Name == name);

        /// <summary>The state the active state's transition for this event leads to.</summary>
        FsmState Target(string eventName)
        {
            FsmTransition transition = ActiveState.Transitions.FirstOrDefault(t => t.EventName == eventName);
            if (transition == null) return null;
            FsmState state = GetState(transition.ToState);
            if (state == null) Debug.LogError(Name + " : no state named " + transition.ToState);
            return state;
        }

        /// <summary>Enters the start state, unless a state was already set.</summary>
        public void Start()
        {
            if (Started) return;
            Started = true;
            if (StartState != null && GetState(StartState) == null) Debug.LogError(Name + " : no start state named " + StartState);
            Enter(GetState(StartState));
        }

        /// <summary>An event sent to an enabled FSM that has not started yet starts it first, then is taken.</summary>
        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null && !Started && FsmComponent != null && FsmComponent.isActiveAndEnabled) Start();
            if (fsmEvent == null || !Started || Finished || ActiveState == null) return;
            FsmState target = Target(fsmEvent.Name);
            if (target != null) Enter(target);
        }

        public void Event(string eventName) => Event(FsmEvent.GetFsmEvent(eventName));

        /// <summary>Goes to the named state whatever the transitions (and starts the FSM if it had not started).</summary>
        public void SetState(string stateName)
        {
            Started = true;
            Finished = false;
            Enter(GetState(stateName));
        }

        /// <summary>
        /// After the owner was instantiated the copy's actions hold copies of the global variables they named;
        /// they are pointed back at the global ones, as the engine's name lookup would have done.
        /// </summary>
        internal void RelinkGlobals()
        {
            NamedVariable[] locals = Variables.GetAllNamedVariables(), globals = FsmVariables.GlobalVariables.GetAllNamedVariables();
            foreach (FsmState state in States)
                foreach (FsmStateAction action in state.Actions)
                    foreach (FieldInfo field in action.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!(field.GetValue(action) is NamedVariable v) || v.Name == "" || locals.Contains(v)) continue;
                        NamedVariable global = globals.FirstOrDefault(g => g.Name == v.Name && g.GetType() == v.GetType());
                        if (global != null) field.SetValue(action, global);
                    }
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject.Value;
        }

        public void Update() => Step(a => a.OnUpdate());
        public void LateUpdate() => Step(a => a.OnLateUpdate());
        public void FixedUpdate() => Step(a => a.OnFixedUpdate());

        /// <summary>Calls the unfinished actions of the active state; a transition they cause is taken afterwards.</summary>
        void Step(Action<FsmStateAction> call)
        {
            if (busy || !Active || ActiveState == null) return;
            busy = true;
            foreach (FsmStateAction action in ActiveState.Actions)
            {
                if (action.Enabled && action.Entered && !action.Finished) call(action);
                if (pending != null) break;
            }
            if (pending == null) CheckFinished();
            busy = false;
            if (pending != null) Enter(null);
        }

        /// <summary>
        /// Leaves the active state and enters the given one (or the pending one). An event sent while
        /// actions run is only noted, and taken once the running action returns.
        /// </summary>
        void Enter(FsmState state)
        {
            if (busy)
            {
                if (state != null) pending = state;
                return;
            }
            busy = true;
            state = state ?? pending;
            for (int loops = 0; state != null; loops++)
            {
                if (loops == MaxLoops)
                {
                    Debug.LogError(Name + " : more than " + MaxLoops + " state changes at once, stopped in " + ActiveStateName);
                    break;
                }
                Exit();
                pending = null;
                PreviousActiveState = ActiveState;
                ActiveState = state;
                stateDone = false;
                foreach (FsmStateAction action in state.Actions) action.Finished = false;
                foreach (FsmStateAction action in state.Actions)
                {
                    if (!action.Enabled) continue;
                    action.Entered = true;
                    action.OnEnter();
                    if (pending != null) break;
                }
                if (pending == null) CheckFinished();
                state = pending;
            }
            pending = null;
            busy = false;
        }

        void Exit()
        {
            if (ActiveState == null) return;
            foreach (FsmStateAction action in ActiveState.Actions)
            {
                if (!action.Entered) continue;
                action.Entered = false;
                action.OnExit();
            }
        }

        /// <summary>Once all actions are done: FINISHED goes on by its transition, or the FSM finishes if the state has none.</summary>
        void CheckFinished()
        {
            if (stateDone || !ActiveState.Finished) return;
            stateDone = true;
            FsmState target = Target(FsmEvent.Finished.Name);
            if (target != null) pending = target;
            else if (ActiveState.Transitions.Length == 0)
            {
                Exit();
                Finished = true;
            }
        }
    }
}
