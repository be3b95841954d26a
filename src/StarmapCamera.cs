using UnityEngine;

namespace SOLRETOR
{
	/// <summary>
	/// Camera of the starmap view; the view counts as open while it exists. Panning stays inside
	/// the sector's map.
	/// </summary>
	public class StarmapCamera : CameraController
	{
		public static StarmapCamera Instance { get; private set; }

		void OnEnable() { Instance = this; }
		void OnDisable() { Instance = null; }

		public override Vector2 CurrentViewLimits {
			get {
				var sector = Sector.Instance;
				return sector != null ? new Vector2(sector.mapWidth, sector.mapHeight) : Vector2.zero;
			}
		}
	}
}
