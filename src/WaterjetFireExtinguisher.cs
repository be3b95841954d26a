/*
 * Aims a water jet at the nearest fire on the owner's flagship and puts that fire out once the jet
 * has had time to reach it. When idle, each frame it searches the flagship's fire, turns toward
 * the closest spot, sets the particle lifetime to the flight time and starts emission. While
 * active it counts frame time, then extinguishes the stored position and goes idle again.
 * Disabling the component stops emission.
 */
using System;
using UnityEngine;
using SOLRETOR.UI;


namespace SOLRETOR {

	public class WaterjetFireExtinguisher : MonoBehaviourExtended
	{
		public Ownership Ownership { get { return GetCachedComponent<Ownership>(); } }

		[Range(0.1f, 10f)]
		public float extinguishSpeed = 1f;

		public ParticleSystem particleSys;

		private bool isExtinguishing = false;
		private Fire fire;

		private Vector2 fireWorldPos;

		private float waterjetFlyDuration;
		private float timer;


		private void Awake ()
		{
			Stop();
		}

		private void OnDisable ()
		{
			Stop();
		}

		private void Stop ()
		{
			isExtinguishing = false;
			var emObj = particleSys.emission;
			emObj.enabled = false;
		}

		private void Update ()
		{
			if (!isExtinguishing) {
				var playerShip = PerFrameCache.FindFlagship(Ownership.GetOwner());
				if (playerShip == null) return;

				fire = playerShip.Fire;
				if (fire == null) return;

				// The larger grid dimension bounds the search distance.
				var maxPossibleDist = Mathf.Max(fire.gridWidth, fire.gridHeight);
				bool foundFire = fire.FindClosest(out fireWorldPos, transform.position, maxPossibleDist);
				if (foundFire) {
					var dir = fireWorldPos - (Vector2)transform.position;
					var angle = Mathf.Atan2(dir.y, dir.x);
					transform.rotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);

					var dist = Vector2.Distance(particleSys.transform.position, fireWorldPos);
					var sp = particleSys.main.startSpeed;
					var speed = sp.constant;
					// Flight time is distance over the constant start speed; e.g. 6 units at 3
					// units/s gives 2 s, which also becomes the particle lifetime.
					waterjetFlyDuration = dist / speed;

					var mainObj = particleSys.main;
					mainObj.startLifetime = new ParticleSystem.MinMaxCurve(waterjetFlyDuration);

					var emObj = particleSys.emission;
					emObj.enabled = true;

					timer = 0f;
					isExtinguishing = true;
				}
			} else {
				if (timer >= waterjetFlyDuration) {
					if (fire != null) fire.ExtinguishFireAtInstantly(fireWorldPos);
					var emObj = particleSys.emission;
					emObj.enabled = false;
					isExtinguishing = false;
				} else {
					timer += Time.deltaTime;
				}
			}
		}
	}

}
