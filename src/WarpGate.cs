/*
 * Marks a POI as one end of a warp gate, keeps a line visualizer pointing at the destination gate,
 * and persists that link. Loading has two phases: Load stores the saved reference in a GoLinker,
 * then Link must run afterward to resolve it into Destination and drop the linker.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace SOLRETOR
{
    [RequireComponent(typeof(POI))]
    public class WarpGate : MonoBehaviourExtended, ILoadSave
    {
        [Tooltip("This is where a starmap ship is placed when it arrives on this warp gate")]
        public GameObject arrivals;

        [Tooltip("Points to the other end of this warp gate. May be null")] [SerializeField]
        private WarpGate destination;

        [Tooltip("Visualizes where warp gate points to")]
        public LineRendererEndpoints visualizer;

        private GoLinker goLinker;

        public WarpGate Destination
        {
            get => destination;
            set
            {
                destination = value;
                // The setter keeps the visualizer's end in step with the destination, clearing it
                // when the destination is null.
                if (visualizer != null) visualizer.end = destination == null ? null : destination.gameObject;
            }
        }

        public POI POI => GetCachedComponent<POI>();

        private void OnEnable()
        {
            if (visualizer != null) visualizer.start = gameObject;
        }

        public void Save(ES2Writer w)
        {
            GoLinker.SaveGoRef(w, Destination, "WarpGate.destination");
        }

        public void Load(ES2Reader r)
        {
            goLinker = new GoLinker();
            goLinker.LoadGoRef(r, "WarpGate.destination");
        }

        public void Link()
        {
            Destination = goLinker.LinkGoRef<WarpGate>("WarpGate.destination");
            // The linker is released after resolving, so Link needs a preceding Load.
            goLinker = null;
        }
    }
}
