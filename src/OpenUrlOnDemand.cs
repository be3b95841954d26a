/*
 * Opens the configured url through Unity when OpenUrl is invoked.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class OpenUrlOnDemand : MonoBehaviour
	{
		public string url;

		public void OpenUrl()
		{
			Application.OpenURL(url);
		}
	}
}
