using UnityEngine;

namespace SOLRETOR {
	[RequireComponent(typeof(ShipModule))]
	public class IntegrityModule : MonoBehaviourExtended, IHasModule, ILoadSave {

		public ShipModule Module {
			get { return GetCachedComponent<ShipModule> (); }
		}

		void Start() {
			// reset rotation to the one baked into the prefab
			// otherwise modules that replaced a broken module
			// would face the wrong direction
			Module.ResetUnpackedGroupRotation();
		}

		/// <summary>
		/// Reapplies the prefab rotation every frame while unpacked, so a rotation set elsewhere
		/// does not last.
		/// </summary>
		void Update() {
			var m = Module;
			if (m.IsPacked)
				return;
			m.ResetUnpackedGroupRotation();
		}

		/// <summary>
		/// Nothing is written or read. These members exist for ILoadSave.
		/// </summary>
		public void Save(ES2Writer w) {
		}

		public void Load(ES2Reader r) {
		}

		public void Link() {
		}

	}

}
