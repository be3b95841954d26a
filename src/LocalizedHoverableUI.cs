/*
 * At Start, replaces the sibling HoverableUI's hover text with its translation, and exposes that
 * text, a length hint and a comment through IHasLocalizedValue.
 */
using UnityEngine;

namespace SOLRETOR {
[RequireComponent(typeof(HoverableUI))]
public class LocalizedHoverableUI : MonoBehaviour, IHasLocalizedValue
{

	public int maxLengthHint;
	public string comment;

	/// <summary>
	/// After Start this returns the translated text rather than the source key.
	/// </summary>
	public string Value {
		get { return GetComponent<HoverableUI>().hoverText; }
	}

	public int MaxLengthHint {
		get { return maxLengthHint; }
	}

	public string Comment {
		get { return comment; }
	}

	void Start()
	{
		var hoverable = GetComponent<HoverableUI>();
		hoverable.hoverText = Localization.GetLocalizedText(hoverable.hoverText);
	}

}

}
