/*
 * At Start, replaces the sibling TextMesh's string with its translation, and exposes it, a length
 * hint and a comment through IHasLocalizedValue.
 */
using UnityEngine;

namespace SOLRETOR {
[RequireComponent(typeof(TextMesh))]
public class LocalizedTextMesh : MonoBehaviour, IHasLocalizedValue
{

	public int maxLengthHint;
	public string comment;

	/// <summary>
	/// After Start this returns the translated text rather than the source key.
	/// </summary>
	public string Value {
		get { return GetComponent<TextMesh>().text; }
	}

	public int MaxLengthHint {
		get { return maxLengthHint; }
	}

	public string Comment {
		get { return comment; }
	}

	void Start()
	{
		var text = GetComponent<TextMesh>();
		text.text = Localization.GetLocalizedText(text.text);
	}

}

}
