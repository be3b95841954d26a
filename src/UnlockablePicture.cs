/*
 * Holds a sprite and text assigned in the inspector.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class UnlockablePicture : MonoBehaviour
    {
        public Sprite picture;
        public string text;
    }
}
