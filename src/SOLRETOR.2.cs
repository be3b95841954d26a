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

	/// <summary>
	/// StringBuilder.Append for an int in an IntFormat: 3 gives "+3", and 0 gives "0", "", "-0" or "+0".
	/// </summary>
	public static class IntFormatExtensions{
		public static System.Text.StringBuilder Append(this System.Text.StringBuilder sb, int value, IntFormat format){
			switch(format){
				case IntFormat.PlusMinus: return sb.Append(value.ToString("+0;-0;0"));
				case IntFormat.PlusMinusEmpty: return value == 0 ? sb : sb.Append(value.ToString("+0;-0"));
				case IntFormat.PlusMinus_ZeroIsMinus: return sb.Append(value.ToString("+0;-0;-0"));
				case IntFormat.PlusMinus_ZeroIsPlus: return sb.Append(value.ToString("+0;-0;+0"));
				default: return sb.Append(value);
			}
		}
	}

	public enum CursorType{
		None, Main, Select, SelectEnemy, Move, Attack, Facing, CantDoIt
	}

}
