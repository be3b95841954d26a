using UnityEngine;

namespace SOLRETOR.UI
{
    /// <summary>
    /// Marks a UI element the tutorial arrow can point at. The object also needs the Unity tag
    /// "Tutorial arrow tag" to be found.
    /// </summary>
    public class TutorialArrowTag : MonoBehaviour
    {
        /// <summary>
        /// The arrow's rotation about Z in degrees.
        /// </summary>
        public enum Orientation { Right = 0, Up = 90, Left = 180, Down = 270 }

        [Tooltip("TutorialArrow actions look for this text")]
        public string arrowTag;
        public Orientation orientation;
    }
}
