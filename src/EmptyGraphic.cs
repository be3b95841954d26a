/*
 * A UI Graphic that clears its mesh, so it draws nothing yet still has a rect that UI raycasts can
 * hit.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
