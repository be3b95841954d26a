/*
 * Builds a sector's stars from a StarmapTemplate taken at random from a pool. OnEnter needs both a
 * template and a Sector on parentGameObject. It collects StarTemplate components from the
 * template's direct children, copies the map size, then runs Place, SetNames and Link in that
 * order before refreshing warp line visuals. Place and Link rely on the star list and the template
 * list sharing indexes.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
	[ActionCategory("SOLRETOR")]
	[Tooltip("Places stars on starmap by template")]
	public class CreateStarmapByTemplate : FsmStateAction {
		public FsmGameObject starmapTemplatePool;
		public FsmGameObject parentGameObject;

		public override void OnEnter() {
			// Finishes at once; all the work below completes within this call.
			Finish();
			var starmapTemplate =
				starmapTemplatePool.Value != null ?
				GameObjectPool.TakeRandomPrefab<StarmapTemplate>(starmapTemplatePool.Value) :
				null;
			var sector =
				parentGameObject.Value != null ?
				parentGameObject.Value.GetComponent<Sector>() : null;
			if (sector == null || starmapTemplate == null) {
				Debug.LogError("Either sector or starmapTemplate are not present or properly set up. Can't generate stars this way");
				return;
			}
			var starTpls = new List<StarTemplate>();
			// Iterating a Transform visits direct children only; children without StarTemplate are
			// skipped, so indexes count templates only.
			foreach (Transform child in starmapTemplate.transform) {
				var tpl = child.GetComponent<StarTemplate>();
				if (tpl != null)
					starTpls.Add(tpl);
			}
			sector.mapWidth = starmapTemplate.mapWidth;
			sector.mapHeight = starmapTemplate.mapHeight;
			var stars = Place(starTpls, starmapTemplate.allowHorizontalFlip, starmapTemplate.allowVerticalFlip);
			SetNames(stars, starmapTemplate);
			Link(stars, starTpls);
			sector.UpdateWarpLineVisuals();
		}

		List<Star> Place(List<StarTemplate> starTpls, bool allowHorizontalFlip, bool allowVerticalFlip) {
			var result = new List<Star>();
			// One flip decision per map, so the whole layout is mirrored together across the axis
			// through the origin.
			bool flipH = allowHorizontalFlip && SolretorRandom.value > 0.5f;
			bool flipV = allowVerticalFlip && SolretorRandom.value > 0.5f;
			foreach (var starTpl in starTpls) {
				var parent = parentGameObject.Value == null ? null : parentGameObject.Value.transform;
				var starFromPool = GameObjectPool.TakeRandomPrefab<Star>(starTpl.starPool);
				var star = Object.Instantiate(starFromPool, parent);
				var pos = starTpl.transform.position;
				if (flipH)
					pos.x = -pos.x;
				if (flipV)
					pos.y = -pos.y;
				// The random offset is added after flipping, so it is not mirrored.
				star.transform.position = pos + (Vector3) SolretorRandom.insideUnitCircle * starTpl.randomOffsetRadius;
				result.Add(star);
			}
			// Invalidated once, after every star is created, rather than per star.
			PerFrameCache.InvalidateStarCache();
			return result;
		}

		void SetNames(List<Star> starList, StarmapTemplate t) {
			foreach (var star in starList)
				star.DisplayName = Pool<string>.TakeRandomItem(t.starNamePool, Localization.tt("Star"));
		}

		void Link(List<Star> starList, List<StarTemplate> starTpls) {
			// The lists line up index for index because Place adds one star per template, in
			// order.
			int count = Mathf.Min(starList.Count, starTpls.Count);
			// Every star's links are cleared before any link is added.
			for (int i = 0; i < count; ++i)
				starList[i].ClearWarpLinks();
			for (int i = 0; i < count; ++i) {
				var star = starList[i];
				var starTpl = starTpls[i];
				foreach (var link in starTpl.links) {
					int idx = starTpls.FindIndex(st => st == link);
					// Links to templates outside this map's list are ignored.
					if (idx >= 0)
						star.AddWarpLink(starList[idx]);
				}
			}
		}
	} // class
}
