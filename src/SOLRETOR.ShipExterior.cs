/*
 * Registers its Renderer with a ShipHoverAndSelect found among its parents, which then turns
 * exterior visibility on or off; enabling registers, disabling unregisters.
 */
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(Renderer))]
	public class ShipExterior : MonoBehaviourExtended
	{
		public Renderer Renderer { get; private set; }

		private ShipHoverAndSelect lastParent;

		private void OnEnable()
		{
			Renderer = GetComponent<Renderer>();
			RegisterWithParent<ShipHoverAndSelect, ShipExterior>();
		}

		private void OnDisable()
		{
			UnRegisterWithParent<ShipHoverAndSelect, ShipExterior>();
		}

		private void Update()
		{
			// Checked every frame, with lastParent holding the parent it is registered with.
			UpdateRegistrationWithParent<ShipHoverAndSelect, ShipExterior>(ref lastParent);
		}
	}
}
