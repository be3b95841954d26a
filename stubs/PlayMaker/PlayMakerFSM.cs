// Stand-in for PlayMaker (PlayMakerFSM): the component that owns and runs an Fsm.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Holds one Fsm and drives it from the engine's messages: Start enters the start state, Update, LateUpdate
/// and FixedUpdate update the active state's unfinished actions. States and variables are built in code
/// through Fsm and FsmVariables before the first frame.
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
    static readonly List<PlayMakerFSM> all = new List<PlayMakerFSM>();

    Fsm fsm;

    public Fsm Fsm => fsm ?? (fsm = new Fsm(this));
    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }
    public FsmVariables FsmVariables => Fsm.Variables;
    public FsmState[] FsmStates => Fsm.States;
    public string ActiveStateName => Fsm.ActiveStateName;
    public bool Active => Fsm.Active;

    public void SendEvent(string eventName) => Fsm.Event(eventName);
    public void SetState(string stateName) => Fsm.SetState(stateName);

    /// <summary>Sends the event to every FSM alive.</summary>
    public static void BroadcastEvent(string eventName)
    {
        foreach (PlayMakerFSM f in all.ToArray()) if (f != null) f.SendEvent(eventName);
    }

    void Awake()
    {
        all.Add(this);
        Fsm.RelinkGlobals();
    }
    void Start() => Fsm.Start();
    void Update() => Fsm.Update();
    void LateUpdate() => Fsm.LateUpdate();
    void FixedUpdate() => Fsm.FixedUpdate();
    void OnDestroy() => all.Remove(this);
}
