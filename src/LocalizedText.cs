/*
 * At Start, replaces the sibling UI Text's string with its translation, and exposes that string, a
 * length hint and a comment through IHasLocalizedValue.
 */
using UnityEngine;

namespace SOLRETOR {
[RequireComponent(typeof(UnityEngine.UI.Text))]
public class LocalizedText : MonoBehaviour, IHasLocalizedValue
{

	public int maxLengthHint;
	public string comment;

	/// <summary>
	/// After Start this returns the translated text rather than the source key.
	/// </summary>
	public string Value {
		get { return GetComponent<UnityEngine.UI.Text>().text; }
	}

	public int MaxLengthHint {
		get { return maxLengthHint; }
	}

	public string Comment {
		get { return comment; }
	}

	void Start()
	{
		var text = GetComponent<UnityEngine.UI.Text>();
		text.text = Localization.GetLocalizedText(text.text);
	}

}

}
