/*
 * Holds images that receive the player mothership's cutscene sprite, and exposes a cached
 * Animator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{

public class Cutscene : MonoBehaviourExtended
{
	[Tooltip("These renderers will get current player mothership cutsceneSprite")]
	public Image[] shipImages;

	public Animator Animator
	{
		get
		{
			return GetCachedComponentInChildren<Animator>("Position");
		}
	}
}

}
