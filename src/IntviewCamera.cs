/*
 * Registers the enabled instance as a static singleton and gives smaller view limits while the
 * current point of interest is a shop.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class IntviewCamera : CameraController
	{

		public static IntviewCamera Instance { get; private set; }

		void OnEnable ()
		{
			IntviewCamera.Instance = this;
		}

		void OnDisable ()
		{
			IntviewCamera.Instance = null;
		}

		public Vector2 limits = new Vector2 (150.0f, 75.0f);
		public Vector2 limitsInShop = new Vector2 (25.0f, 18.0f);
		public GameObject powerManagementDarkeningGo;

		/// <summary>
		/// Uses the wider limits whenever POI.Current is null, so the camera still has bounds with
		/// no active point of interest.
		/// </summary>
		public override Vector2 CurrentViewLimits {
			get {
				var poi = POI.Current;
				return (poi != null) && poi.IsShop ? limitsInShop : limits;
			}
		}
	}

}
