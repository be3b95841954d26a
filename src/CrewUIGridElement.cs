/*
 * Fills one grid cell in the crew UI with a name, optional death message and layered avatar, taken
 * either from a buyable item or from a stored crewmember record; a null source clears the cell.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{

public class CrewUIGridElement : MonoBehaviour
{
	public Image avatar;
	public Image coloredAvatar;
	public Image coloredAvatar2;

	[Tooltip("optional")]
	public Text displayName;

	[Tooltip("optional")]
	public Text deathMessage;

	[System.NonSerialized]
	public GameObject itemGo;

	/// <summary>
	/// Yielding a non-null value waits one frame, after which scale and z position are reset.
	/// </summary>
	IEnumerator Start()
	{
		yield return 1;

		transform.localScale = Vector3.one;
		var p = transform.position;
		p.z = 0;
		transform.position = p;
	}

	public void FillWithDataFrom(IBuyable c)
	{
		// Cast to UnityEngine.Object so Unity's equality also treats destroyed objects as null.
		if (c as Object == null)
		{
			Clear();
			return;
		}

		itemGo = c.gameObject;

		if (displayName != null)
		{
			displayName.text = c.DisplayNameLocalized;
		}

		MultipartAvatar.Apply(c.Avatar, avatar, coloredAvatar, coloredAvatar2);
	}

	public void FillWithDataFrom(CrewmemberRecord r)
	{
		if (r == null)
		{
			Clear();
			return;
		}

		// A record has no live object, so any previous itemGo is dropped.
		itemGo = null;

		if (displayName != null)
		{
			displayName.text = r.crewDisplayName;
		}

		if (deathMessage != null)
		{
			deathMessage.text = Localization.TT(r.missingMessage);
		}

		MultipartAvatar.Apply(r.Avatar, avatar, coloredAvatar, coloredAvatar2);
	}

	void Clear()
	{
		if (displayName != null)
		{
			displayName.text = null;
		}

		if (deathMessage != null)
		{
			deathMessage.text = null;
		}

		avatar.enabled = false;
		coloredAvatar.enabled = false;
		coloredAvatar2.enabled = false;
	}
}

}
