/*
 * A Pool specialized to Sprite assets that adds no members of its own.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class SpritePool : Pool<Sprite>
    {

    }
}
