using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// A sector's starmap layout: its StarTemplate children are the stars, and the map may be
    /// mirrored on either axis when it is used.
    /// </summary>
    public class StarmapTemplate : MonoBehaviour
    {
        public int mapWidth = 1600;
        public int mapHeight = 900;
        public bool allowHorizontalFlip;
        public bool allowVerticalFlip;
        [Localized]
        public StringPool starNamePool;
    }
}
