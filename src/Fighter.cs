/*
 * Fighter ship module holding combat ratings in the 0..1 range, a camera, and an optional shield.
 * Each frame the shield object is active only while it has shield points.
 */
using System;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(ShipModule))]
	[RequireComponent(typeof(PlayMakerFSM))]
	public class Fighter : MonoBehaviourExtended, IHasModule
	{
		public Camera fighterCamera;

		public string displayClass;

		public Shield shield;

		[Range(0, 1)]
		public float accuracy = 0;

		[Range(0, 1)]
		public float dodge = 0;

		[Range(0, 1)]
		public float deflect = 0;

		public float approxDiameter = 10;

		public ShipModule Module
		{
			get
			{
				return this.GetCachedComponent<ShipModule>();
			}
		}

		public bool HasShield
		{
			get
			{
				// This depends on generators being present, not on current ShieldPoints, so it can
				// be true while the shield object is hidden.
				return shield != null && shield.HasGenerators();
			}
		}

		private void Update()
		{
			if (shield != null)
			{
				// The toggle runs on the Fighter, so a deactivated shield is shown again once its
				// points rise above zero.
				shield.gameObject.SetActive(shield.ShieldPoints > 0);
			}
		}
	}
}
