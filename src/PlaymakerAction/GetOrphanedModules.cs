/*
 * Collects from the per-frame module cache each unpacked module whose Ownership reports it as
 * orphaned. It stores them as an array sorted by object name, together with their count, once or
 * on each frame when everyFrame is set.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Picks leftover modules from scene into an array (after battle loot)")]
	public class GetOrphanedModules : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
        [ArrayEditor(VariableType.GameObject)]
		public FsmArray storeModuleGOs;
		[UIHint(UIHint.Variable)]
		public FsmInt storeModuleCount;
        public bool everyFrame;
		
		
		public override void OnEnter()
		{
			DoIt();
			
			if (!everyFrame)
				Finish();				
		}
		
		public override void OnUpdate()
		{
			DoIt();
		}

		void DoIt()
		{
            List<GameObject> result = new List<GameObject>();
		    var cached = PerFrameCache.CachedModules;
		    foreach (var cm in cached)
		    {
		        if (cm != null && !cm.IsPacked && cm.Ownership.GetIsOrphan())
                    result.Add(cm.gameObject);
            }

            // Sorting by name gives the same order no matter what order the cache returns the
            // modules in.
            result.Sort((a, b) => a.name.CompareTo(b.name));

            // A new array is assigned on each call; when nothing matches, the array is empty and
            // the count is 0.
            storeModuleGOs.Values = result.ToArray();
			storeModuleCount.Value = result.Count;
		}
    }
}
