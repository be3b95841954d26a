// Stand-in for PlayMaker (HutongGames.PlayMaker): MouseButton, the mouse button an action listens to.
namespace HutongGames.PlayMaker
{
    public enum MouseButton { Left }
}
