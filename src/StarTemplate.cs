using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Where a StarmapTemplate places one star, and which other template stars it has warp routes
    /// to.
    /// </summary>
    public class StarTemplate : MonoBehaviour
    {
        [Tooltip("Star prefab or pool")]
        public GameObject starPool;
        [Tooltip("The star is placed randomly inside this radius around the template position")]
        public float randomOffsetRadius;
        [Tooltip("Template stars of the same starmap template this one has warp routes to")]
        public List<StarTemplate> links = new List<StarTemplate>();
    }
}
