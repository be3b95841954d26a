// The program's start: does what the game's first scene does. It creates the objects that src/ finds at
// start-up, builds the Main FSM's first states from the project's own start-up actions, and runs the
// engine stand-in's player loop until Application.Quit() or the number of frames given on the command line.
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.StandIn;

public static class Program
{
    public const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : -1;
        StartGame();
        int ran = Player.Run(frames, FrameTime);
        Debug.Log("Ran " + ran + " frames");
        return 0;
    }

    /// <summary>
    /// The first scene: the Main FSM object with Main, its start-up states, and the game's managers.
    /// </summary>
    public static GameObject StartGame()
    {
        new GameObject("World rules").AddComponent<WorldRules>();
        new GameObject("Visual settings").AddComponent<VisualSettings>();

        var mainGo = new GameObject("Main FSM");
        mainGo.tag = SOLRETOR.Main.TAG;
        var fsm = mainGo.AddComponent<PlayMakerFSM>();
        fsm.FsmName = "Main FSM";
        var vars = FsmVariables.GlobalVariables;
        fsm.Fsm.AddState("Startup", new GameStartupCode()).AddTransition("FINISHED", "Apply settings");
        fsm.Fsm.AddState("Apply settings", new ApplySettings()).AddTransition("FINISHED", "Read settings");
        fsm.Fsm.AddState("Read settings", new ReadSettings
        {
            storeMusicVolume = vars.GetFsmFloat("music volume"),
            storeSfxVolume = vars.GetFsmFloat("sfx volume"),
            storeUiVolume = vars.GetFsmFloat("ui volume"),
            storePanKeySensitivity = vars.GetFsmFloat("pan key sensitivity"),
            storeCameraSmoothing = vars.GetFsmFloat("camera smoothing"),
            storeMouseBehaviour = vars.GetFsmInt("mouse behaviour"),
            storePostProcessing = vars.GetFsmInt("post processing"),
            storeShowTips = vars.GetFsmBool("show tips"),
            storeShowCrewOutline = vars.GetFsmBool("show crew outline"),
        }).AddTransition("FINISHED", "Main menu");
        fsm.Fsm.AddState("Main menu");
        fsm.Fsm.StartState = "Startup";
        mainGo.AddComponent<SOLRETOR.Main>();
        return mainGo;
    }
}
