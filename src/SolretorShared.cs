using System.Text;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Buffers shared by code that runs on the main thread one call at a time, so the physics
    /// queries and text building allocate nothing, and the two locks that keep popups and POI
    /// events from running at the same time (taken through SolretorMutexes).
    /// </summary>
    public static class SolretorShared
    {
        public static readonly Collider2D[] Colliders1 = new Collider2D[1];
        public static readonly Collider2D[] Colliders16 = new Collider2D[16];
        public static readonly Collider2D[] Colliders128 = new Collider2D[128];
        public static readonly RaycastHit2D[] RaycastHits1 = new RaycastHit2D[1];
        public static readonly RaycastHit2D[] RaycastHits16 = new RaycastHit2D[16];

        /// <summary>
        /// Holder of the UI lock: the FSM whose popup is showing, or null.
        /// </summary>
        public static MonoBehaviour uiLockHolder;

        /// <summary>
        /// Holder of the event lock: the POI being visited (see POI.Current) or an FSM, or null.
        /// </summary>
        public static MonoBehaviour eventLockHolder;

        private static readonly StringBuilder stringBuilder = new StringBuilder();
        private static readonly StringBuilder stringBuilder2 = new StringBuilder();

        /// <summary>
        /// Emptied on every get, so take it once and finish the text before anything else takes it.
        /// </summary>
        public static StringBuilder StringBuilder { get { stringBuilder.Length = 0; return stringBuilder; } }

        /// <summary>
        /// A second builder for text built while StringBuilder is in use.
        /// </summary>
        public static StringBuilder StringBuilder2 { get { stringBuilder2.Length = 0; return stringBuilder2; } }
    }
}
