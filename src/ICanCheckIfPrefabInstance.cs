/*
 * Lets an object report whether it was instantiated from a given prefab.
 */
using UnityEngine;

namespace SOLRETOR{
	public interface ICanCheckIfPrefabInstance{
		bool IsInstanceOf(Object prefab);
	}
}
