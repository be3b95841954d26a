// Stand-in for UnityEngine (Unity engine): Animator and RuntimeAnimatorController; parameters are kept, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public enum AnimatorUpdateMode
	{
		Normal = 0
	}

	/// <summary>The state an animator layer is in.</summary>
	public struct AnimatorStateInfo
	{
		readonly string stateName;

		internal AnimatorStateInfo(string stateName)
		{
			this.stateName = stateName;
		}

		public bool IsName(string name)
		{
			return stateName == name;
		}
	}

	/// <summary>
	/// Keeps the parameters set on it (a trigger stays set, as nothing consumes it). No state machine
	/// runs, so every layer stays in an unnamed state.
	/// </summary>
	public class Animator : Behaviour
	{
		[System.NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		[System.NonSerialized] readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		[System.NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public RuntimeAnimatorController runtimeAnimatorController;
		public AnimatorUpdateMode updateMode;
		public float speed = 1f;

		public void SetBool(string name, bool value)
		{
			bools[name] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			bools.TryGetValue(name, out value);
			return value;
		}

		public void SetTrigger(string name)
		{
			bools[name] = true;
		}

		public void SetInteger(string name, int value)
		{
			ints[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo("");
		}
	}
}
