/*
 * Orders sibling UI objects by an integer order. SetRightSiblingIndex puts child just before the
 * first container child with a larger order, or at the end; a child without UIElementOrder isn't
 * moved.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class UIElementOrder : MonoBehaviour
    {
        public int order;

        public static void SetRightSiblingIndex(GameObject container, GameObject child)
        {
            var uiOrder = child.GetComponent<UIElementOrder>();
            if (uiOrder == null)
                return;
            
            var childsOrder = uiOrder.order;
            var containerTr = container.transform;            
            var childrenCount = containerTr.childCount;
            int newSiblingIndex = childrenCount;
            
            for (int i = 0; i < containerTr.childCount; i++)
            {
                var otherChild = containerTr.GetChild(i);
                var otherChildOrder = otherChild.GetComponent<UIElementOrder>();
                if (otherChildOrder == null)
                    continue;

                if (otherChildOrder.order > childsOrder)
                {
                    newSiblingIndex = i;
                    // If the child already sits earlier in the same container, moving it shifts
                    // later siblings down by one, so the index is reduced. Example: A(1), X(5),
                    // B(9) gives 2, reduced to 1, and X stays.
                    if (child.transform.parent == containerTr && child.transform.GetSiblingIndex() < i)
                        newSiblingIndex--;
                    break;
                }
            }
            
            child.transform.SetSiblingIndex(newSiblingIndex);
        }
    }
}
