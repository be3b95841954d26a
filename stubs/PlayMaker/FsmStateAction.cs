// Stand-in for PlayMaker (HutongGames.PlayMaker): FsmStateAction, the base class of every action of a state.
using System;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// One action of a state. The FSM calls OnEnter when its state is entered, then every frame OnUpdate,
    /// OnLateUpdate and OnFixedUpdate until the action calls Finish(), and OnExit when the state is left.
    /// </summary>
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; private set; }
        public FsmState State { get; private set; }
        public bool Enabled { get; set; } = true;
        [field: NonSerialized] public bool Finished { get; internal set; }
        [field: NonSerialized] internal bool Entered { get; set; }

        /// <summary>
        /// Binds the action to its state. Fields a scene would never have left empty are filled as the
        /// engine's loading does: a variable or owner-default field gets a fresh one, an array an empty one.
        /// </summary>
        public virtual void Init(FsmState state)
        {
            State = state;
            Fsm = state.Fsm;
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetValue(this) != null) continue;
                Type type = field.FieldType;
                if (type.IsArray) field.SetValue(this, Array.CreateInstance(type.GetElementType(), 0));
                else if ((typeof(NamedVariable).IsAssignableFrom(type) && !type.IsAbstract) || type == typeof(FsmOwnerDefault))
                    field.SetValue(this, Activator.CreateInstance(type));
            }
        }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnExit() { }

        /// <summary>Marks the action done: it gets no more updates, and when all are done the state sends FINISHED.</summary>
        public void Finish() { Finished = true; }

        public void LogError(string text) => Debug.LogError(Prefix + text);

        string Prefix => (Fsm == null ? "" : Fsm.Name + " : ") + (State == null ? "" : State.Name + " : ") + GetType().Name + " : ";
    }
}
