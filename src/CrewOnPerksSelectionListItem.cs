/*
 * Fills a crew list row for perk selection from a Crewmember: layered avatar images via
 * MultipartAvatar, the editable name field, and a localized description as hover text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
	public class CrewOnPerksSelectionListItem : MonoBehaviour
	{
		public Image avatar;
		public Image coloredAvatar;
		public Image coloredAvatar2;
		public InputField displayName;

		public HoverableUI hoverableUI;

		public void FillWithDataFrom(Crewmember item)
		{
			MultipartAvatar.Apply(item.avatar, avatar, coloredAvatar, coloredAvatar2);
			displayName.text = item.displayName;
			hoverableUI.hoverText = Localization.TT(item.description);
		}
	}
}
