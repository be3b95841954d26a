using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    /// <summary>
    /// Finds what a selection box or click picks, for actions that give the layers as a list.
    /// </summary>
    public static class AddToSelection
    {
        /// <summary>
        /// The layers are layer numbers; colliders on any of them count. Equal corners make it a
        /// click at that point.
        /// </summary>
        public static List<Collider2D> GetCollider2DsByScreenRect(Vector2 pixelCoordsA, Vector2 pixelCoordsB, FsmInt[] layers)
        {
            int layerMask = 0;
            foreach (var layer in layers)
                layerMask |= 1 << layer.Value;
            return SelectionManager.GetCollider2DsByScreenRect(pixelCoordsA, pixelCoordsB, layerMask);
        }
    }
}
