/*
 * Satisfies the load and save interface with empty methods, so a planet stores and links nothing.
 */
namespace SOLRETOR
{
    public class Planet : MonoBehaviourExtended, ILoadSave
    {
        private POI POI                         { get { return GetCachedComponent<POI>(true); } }

        public void Save(ES2Writer w) { }

        public void Load(ES2Reader r) { }

        public void Link() { }
    }
}
