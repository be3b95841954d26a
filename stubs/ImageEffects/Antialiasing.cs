// Stand-in for Unity Standard Assets (UnityStandardAssets.ImageEffects): Antialiasing, a camera effect; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Antialiasing : MonoBehaviour
	{
	}
}
