/*
 * At Start, fits the sector's map height into the orthographic camera with a margin. For example,
 * mapHeight 900 and extraZoom 50 give 450 + 50 = 500.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class SectorCamera : CameraController
	{
		public static SectorCamera Instance {get; private set;}

		public float extraZoom = 50;

		void Start()
		{
			var sector = Sector.Instance;
			if (sector != null && targetCamera != null)
				targetCamera.orthographicSize = sector.mapHeight / 2 + extraZoom;
		}

		void OnEnable() {Instance = this;}
		void OnDisable() {Instance = null;}
	}
}
