using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;

namespace SOLRETOR{
	/// <summary>
	/// Any sits at 100, apart from the real cameras, so new cameras can be added before it without
	/// changing it.
	/// </summary>
	public enum SceneCamera{
		None, Sector, Starmap, Intview, Any = 100
	}

	/// <summary>
	/// The suffixed variants differ only in how zero is shown, whether empty, with a minus or with
	/// a plus.
	/// </summary>
	public enum IntFormat{Default, PlusMinus, PlusMinusEmpty, PlusMinus_ZeroIsMinus, PlusMinus_ZeroIsPlus}

	public enum CursorType{
		None, Main, Select, SelectEnemy, Move, Attack, Facing, CantDoIt
	}

}
