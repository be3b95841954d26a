// Stand-in for Unity Standard Assets (UnityStandardAssets.ImageEffects): NoiseAndGrain, a camera effect; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class NoiseAndGrain : MonoBehaviour
	{
	}
}
