/*
 * Once a Fire is found in a parent, sets a fire at this object's position on average about chance
 * times per second. The parent lookup is retried on about one frame in five, and frames with
 * deltaTime of 0.2 s or more never ignite.
 */
using UnityEngine;

using SOLRETOR.UI;

namespace SOLRETOR
{
	public class SelfCombustible : MonoBehaviourExtended
	{
		public float chance;
		Fire cachedFire;

		void Update()
		{
			if (cachedFire == null && SolretorRandom.value < 0.2f)
				cachedFire = this.GetCachedComponentInParent<Fire>(false);

			if (cachedFire != null && Time.deltaTime < 0.2f && SolretorRandom.value < chance * Time.deltaTime)
			{
				cachedFire.SetFireAt(transform.position);
				StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Bad, TT("Module malfunctioned, fire in ship"));
			}
		}
	}
}
