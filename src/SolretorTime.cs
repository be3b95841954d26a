using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// The game speed set by the player, popups and actions (0 pauses, 1 is normal, more is fast
    /// forward). Gameplay reads scaled time, so this sets the engine's time scale; unscaled time
    /// keeps the UI running while paused.
    /// </summary>
    public static class SolretorTime
    {
        public static float timeScale
        {
            get { return Time.timeScale; }
            set { Time.timeScale = value; }
        }

        public static bool IsPaused { get { return timeScale <= 0f; } }

        public static bool IsFastForward { get { return timeScale > 1f; } }
    }
}
