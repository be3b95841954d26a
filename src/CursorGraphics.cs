/*
 * Tags a hovered collider with a cursor type and priority.
 */
using UnityEngine;

namespace SOLRETOR
{

public class CursorGraphics : MonoBehaviour
{
	public CursorType cursor;
	public int priority;
}

}
