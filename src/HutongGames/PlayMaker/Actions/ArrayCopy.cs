/*
 * Assigns the source array's values to the destination on entering the state, and again each frame
 * while everyFrame is set.
 */
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Array)]
	[Tooltip("Copies one Array to another")]
	public class ArrayCopy : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmArray sourceArray;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmArray destinationArray;

		/// <summary>
		/// When false, the action finishes right after the first copy.
		/// </summary>
		public bool everyFrame;

		public override void Reset()
		{
			sourceArray = null;
			destinationArray = null;
		}

		public override void OnEnter()
		{
			DoCopy();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoCopy();
		}

		void DoCopy()
		{
			destinationArray.Values = sourceArray.Values;
		}
	}
}
