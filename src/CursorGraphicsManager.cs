/*
 * Each frame, casts a ray from the chosen scene camera through the mouse into 2D colliders and
 * sets the cursor from the highest-priority CursorGraphics hit, falling back to the main cursor.
 * Each cursor type maps to a normal and a pressed texture plus a hotspot offset from References,
 * and the pressed texture is used while the left button is held.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{

public class CursorGraphicsManager : MonoBehaviour
{
	public const float MAX_RAYCAST_DISTANCE = 1000;

	[Serializable]
	public class References
	{
		public Texture2D main;
		public Texture2D mainDown;

		public Texture2D select;
		public Texture2D selectDown;

		public Texture2D selectEnemy;
		public Texture2D selectEnemyDown;

		public Texture2D move;
		public Texture2D moveDown;

		public Texture2D attack;
		public Texture2D attackDown;

		public Texture2D facing;
		public Texture2D facingDown;

		public Texture2D cantDoIt;

		public Vector2 mainOffset;
		public Vector2 selectOffset;
		public Vector2 selectEnemyOffset;
		public Vector2 moveOffset;
		public Vector2 attackOffset;
		public Vector2 facingOffset;
		public Vector2 cantDoItOffset;
	}

	public References references;

	public SceneCamera cam = SceneCamera.Starmap;

	public LayerMask layerMask = ~0;

	void Start()
	{
		Cursor.SetCursor(references.main, references.mainOffset, CursorMode.Auto);
	}

	void Update()
	{
		var c = PerFrameCache.FindSceneCamera(cam);

		// With no camera the cursor is left unchanged for this frame.
		if (c == null || c.targetCamera == null)
		{
			return;
		}

		CursorGraphics bestHitMatch = null;

		var ray = c.targetCamera.ScreenPointToRay(Input.mousePosition);
		// Shared preallocated buffer; hits beyond its length are dropped.
		var hits = SolretorShared.RaycastHits16;
		var hitCount = Physics2D.GetRayIntersectionNonAlloc(ray, hits, MAX_RAYCAST_DISTANCE, layerMask);

		for (int i = 0; i < hitCount; i++)
		{
			var h = hits[i].collider.transform;

			if (((1 << h.gameObject.layer) & layerMask.value) != 0)
			{
				var cg = h.GetComponent<CursorGraphics>();

				if (cg != null)
				{
					// Only strictly greater priority replaces, so on ties the earlier hit stays;
					// entries with cursor None never win.
					if (bestHitMatch == null || cg.priority > bestHitMatch.priority)
					{
						if (cg.cursor != CursorType.None)
						{
							bestHitMatch = cg;
						}
					}
				}
			}
		}

		if (bestHitMatch == null)
		{
			SetCursor(CursorType.Main);
		}
		else
		{
			SetCursor(bestHitMatch.cursor);
		}
	}

	void SetCursor(CursorType cursor)
	{
		switch (cursor)
		{
		case CursorType.None:
			break;

		case CursorType.Main:
			SetCursor(references.main, references.mainDown, references.mainOffset);
			break;

		case CursorType.Select:
			SetCursor(references.select, references.selectDown, references.selectOffset);
			break;

		case CursorType.SelectEnemy:
			SetCursor(references.selectEnemy, references.selectEnemyDown, references.selectEnemyOffset);
			break;

		case CursorType.Move:
			SetCursor(references.move, references.moveDown, references.moveOffset);
			break;

		case CursorType.Attack:
			SetCursor(references.attack, references.attackDown, references.attackOffset);
			break;

		case CursorType.Facing:
			SetCursor(references.facing, references.facingDown, references.facingOffset);
			break;

		case CursorType.CantDoIt:
			SetCursor(references.cantDoIt, references.cantDoIt, references.cantDoItOffset);

			break;

		default:
			// A null texture makes Unity restore the system default cursor.
			SetCursor(null, null, Vector2.zero);
			break;
		}
	}

	static void SetCursor(Texture2D texture, Texture2D downTexture, Vector2 offset)
	{
		// A missing pressed texture falls back to the normal one.
		if (Input.GetMouseButton(0) && downTexture != null)
		{
			Cursor.SetCursor(downTexture, offset, CursorMode.Auto);
		}
		else
		{
			Cursor.SetCursor(texture, offset, CursorMode.Auto);
		}
	}
}

}
