/*
 * Lets the user drag a UI RectTransform by this handle. The drag offset is measured in UI-scale
 * units from where the drag began. When uniqueSaveTag is set, the end position is stored with ES2
 * under a key per tag and screen resolution, and it is restored in Start. The prefab position is
 * remembered so RevertPosition can return to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SOLRETOR
{
public class DragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{	
	public RectTransform draggable;
	
	public string uniqueSaveTag;
	public const string SAVE_PATH = "ui layout.es2";

	private Vector2 originalPos;
	private Vector2 startUiPos;
	private Vector2 startMousePos;	

	private void Start()
	{
		originalPos = draggable.anchoredPosition;
		if (!string.IsNullOrEmpty(uniqueSaveTag) && ES2.Exists(GetSaveFullPath()))
		{
			draggable.anchoredPosition = ES2.Load<Vector2>(GetSaveFullPath());
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		startUiPos = draggable.anchoredPosition;
		// Dividing by UiScale expresses the mouse in the same units as anchoredPosition, so the
		// delta can be added directly.
		startMousePos = Input.mousePosition / Settings.UiScale;
	}

	public void OnDrag(PointerEventData eventData)
	{
		UpdatePos();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		UpdatePos();

		if (!string.IsNullOrEmpty(uniqueSaveTag))
		{
			ES2.Save(draggable.anchoredPosition, GetSaveFullPath());
		}
	}

	[ContextMenu("RevertPosition")]
	public void RevertPosition()
	{
		draggable.anchoredPosition = originalPos;
	}

	private void UpdatePos()
	{
		VisualSettings visSettings = VisualSettings.Instance;
		RectOffset edgekeepout = (visSettings != null) ? visSettings.dragScreenEdgeKeepout : new UnityEngine.RectOffset(10, 10, 10, 10);
		// The mouse, not the panel, is clamped to the screen minus keepout margins (10 px per side
		// when no VisualSettings exists), and the result is truncated to whole units.
		Vector2 mousePos = new Vector2(Mathf.Clamp(Input.mousePosition.x, edgekeepout.left, Screen.width - edgekeepout.right), Mathf.Clamp(Input.mousePosition.y, edgekeepout.bottom, Screen.height - edgekeepout.top)) / Settings.UiScale;
		Vector2 resultPos = startUiPos + (mousePos - startMousePos);
		draggable.anchoredPosition = new Vector2((int)resultPos.x, (int)resultPos.y);
	}

	private string GetSaveFullPath()
	{
		// E.g. tag "chat" at 1920x1080 gives "ui layout.es2?tag=chat_1920x1080", so each
		// resolution keeps its own layout.
		return SAVE_PATH + "?tag=" + uniqueSaveTag + "_" + Screen.width + "x" + Screen.height;
	}
}
}
