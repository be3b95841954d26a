/*
 * Drives the small status icons and speech bubble above a crewmember, refreshing them once per
 * frame in LateUpdate from the parent Crewmember's state. Icons for wounds, hunger, enemy
 * presence, unspent skill points and waking up are toggled directly. The speech bubble sprite is
 * chosen through the nested SpeechBubbleContents only when the crewmember's bubble state changes,
 * then shown for speechBubbleTime seconds, tracked by bubbleTimer and prevBubbleState, which
 * persist between frames. A move preview marker is also placed where the crew panel reports this
 * crewmember would move.
 */
using UnityEngine;

namespace SOLRETOR
{

public class CrewStatusVisualizers : MonoBehaviourExtended
{
	public enum BubbleState
	{
		None = 0,
		StartedOperations = 1,
		FinishedOperations = 2,
		FailedOperations = 3,
		StartedRepairs = 4,
		FinishedRepairs = 5,
		FailedRepairs = 6,
		StartedFirefighting = 7,
		FinishedFirefighting = 8,
		FailedFirefighting = 9,
		Eating = 10,
		AutoFightFire = 13,
		SocialLove = 14,
		SocialRandom = 15,
		EnemyAfterBoarding = 17,
		AutoMove = 21,
		AutoAttack = 23,
		AutoOperate = 24,
		AutoRepair = 25,
	}

	[System.Serializable]
	public class SpeechBubbleContents
	{
		[Tooltip("Shown whenever crew receives Move command not directly from the player")]
		public Sprite autoMove;

		[Tooltip("Shown whenever crew receives Attack command not directly from the player")]
		public Sprite autoAttack;

		[System.Serializable]
		public class TypeSpecificSprite
		{
			public ShipModule.Type moduleType;
			public Sprite sprite;
		}

		[Space]
		[Tooltip("Shown whenever crew receives Operate command not directly from the player")]
		public Sprite autoOperateDefault;
		[Tooltip("Module type specific overrides for autoOperateDefault")]
		public System.Collections.Generic.List<TypeSpecificSprite> autoOperate;

		[Tooltip("Shown whenever crew has arrived in a module (IOperatable) it was commanded to operate (player or AI) and it actually can be operated at that time")]
		public Sprite startedOperationsDefault;
		[Tooltip("Module type specific overrides for startedOperationsDefault")]
		public System.Collections.Generic.List<TypeSpecificSprite> startedOperations;

		[Tooltip("Shown whenever crew has completed Operate command. This is makes sense for some module types like Medbay")]
		public Sprite finishedOperationsDefault;
		[Tooltip("Module type specific overrides for finishedOperationsDefault")]
		public System.Collections.Generic.List<TypeSpecificSprite> finishedOperations;

		[Tooltip("Shown whenever crew failed to perform Operate command (and starts waiting until it can resume). Weapon that is out of explosives, module loosing power, etc")]
		public Sprite failedOperationsDefault;
		[Tooltip("Module type specific overrides for failedOperationsDefault")]
		public System.Collections.Generic.List<TypeSpecificSprite> failedOperations;

		[Space]
		[Tooltip("Shown whenever crew receives Repair command not directly from the player")]
		public Sprite autoRepair;

		[Tooltip("Shown whenever crew has arrived in a module or damage token (IRepairable) it was commanded to repair (player or AI) and it actually can be repaired at that time")]
		public Sprite startedRepairs;

		[Tooltip("Shown whenever crew has finished repairing a module or damage token (since AI may give Operate command right after then player may not see it sometimes)")]
		public Sprite finishedRepairs;

		[Tooltip("Shown whenever crew failed to repair. Usually due to lack or resources")]
		public Sprite failedRepair;

		[Space]
		[Tooltip("Shown whenever crew receives FightFire command not directly from the player")]
		public Sprite autoFightFire;
		public Sprite startedFirefighting;
		public Sprite finishedFirefighting;
		public Sprite failedFirefighting;

		[Space]
		[Tooltip("Shown whenever crew consumes resources")]
		public Sprite eating;

		[Tooltip("Shown whenever there is another crew nearby and there's something going on between them")]
		public Sprite socialLove;

		[Tooltip("One of these bubbles is shown when there is another crew nearby")]
		public Sprite[] socialRandom;

		[Tooltip("When a crewmember starts welding in and its owner is Enemy then this is shown")]
		public Sprite enemyAfterBoarding;

		/// <summary>
		/// Returns the sprite for a state; for the four operation states the first list entry whose
		/// moduleType equals the given type wins, else the matching default is used. Example:
		/// StartedOperations with moduleType Medbay and no Medbay entry returns
		/// startedOperationsDefault. States without a case, including None, yield null.
		/// </summary>
		public Sprite EnumToSprite(BubbleState bs, ShipModule.Type moduleType)
		{
			switch (bs)
			{
			case BubbleState.AutoMove: return autoMove;
			case BubbleState.AutoAttack: return autoAttack;
			case BubbleState.AutoOperate:
				var asp = autoOperate.Find(i => i.moduleType == moduleType);
				return asp == null ? autoOperateDefault : asp.sprite;

			case BubbleState.StartedOperations:
				var ssp = startedOperations.Find(i => i.moduleType == moduleType);
				return ssp == null ? startedOperationsDefault : ssp.sprite;

			case BubbleState.FinishedOperations:
				var fsp = finishedOperations.Find(i => i.moduleType == moduleType);
				return fsp == null ? finishedOperationsDefault : fsp.sprite;

			case BubbleState.FailedOperations:
				var fosp = failedOperations.Find(i => i.moduleType == moduleType);
				return fosp == null ? failedOperationsDefault : fosp.sprite;

			case BubbleState.AutoRepair: return autoRepair;
			case BubbleState.StartedRepairs: return startedRepairs;
			case BubbleState.FinishedRepairs: return finishedRepairs;
			case BubbleState.FailedRepairs: return failedRepair;

			case BubbleState.AutoFightFire: return autoFightFire;
			case BubbleState.StartedFirefighting: return startedFirefighting;
			case BubbleState.FinishedFirefighting: return finishedFirefighting;
			case BubbleState.FailedFirefighting: return failedFirefighting;

			case BubbleState.Eating: return eating;

			case BubbleState.SocialLove: return socialLove;
			// Picks one sprite uniformly, since Random.Range with ints excludes the upper bound; a
			// null or empty array gives null. The caller runs this only on a state change, so one
			// pick holds for the whole bubble display.
			case BubbleState.SocialRandom: return socialRandom != null && socialRandom.Length > 0 ? socialRandom[Random.Range(0, socialRandom.Length)] : null;

			case BubbleState.EnemyAfterBoarding: return enemyAfterBoarding;
			default: return null;
			}
		}
	}

	/// <summary>
	/// Seconds the bubble stays up after each state change.
	/// </summary>
	public float speechBubbleTime = 1;

	public GameObject mainGroup;
	public GameObject wounded;
	public GameObject unhappy;
	public GameObject enemy;
	public GameObject hasUnusedSkillPoints;

	public GameObject defreezeGroup;
	public SpriteRenderer defreezeProgress;

	[Tooltip("Enabled if \"load power and crew preset\" is hovered")]
	public GameObject movePresetPreview;
	[Tooltip("Position is updated to show where this crewmember would move to")]
	public Transform movePresetPreviewPos;

	public GameObject speechBubble;
	public SpriteRenderer[] speechBubbleRenderers;
	public SpeechBubbleContents speechBubbleContents;

	/// <summary>
	/// Seconds since the last bubble state change; advanced at the end of every LateUpdate that
	/// gets past the active check.
	/// </summary>
	float bubbleTimer;
	/// <summary>
	/// Starts as None, so a crewmember that begins in None triggers no sprite lookup.
	/// </summary>
	BubbleState prevBubbleState;

	Crewmember Crewmember { get { return GetCachedComponentInParent<Crewmember>(true); } }

	void Start()
	{
		// Not sure why LateUpdate() isn't called on the first frame...
		LateUpdate();
	}

	void LateUpdate()
	{
		var c = Crewmember;
		// Dead or missing crew hide the whole group and skip the rest, so bubbleTimer does not
		// advance while inactive.
		bool active = c != null && !c.IsDead;

		if (mainGroup.activeSelf != active)
		{
			mainGroup.SetActive(active);
		}

		if (!active)
		{
			return;
		}

		// This makes children no rotate along with the crewmember
		transform.rotation = Quaternion.identity;

		var owner = c.Ownership.GetOwner();
		// The enemy marker shows only for Enemy-owned crew standing on a ship with a different
		// owner; enemy crew on their own ship or on no ship show nothing.
		var enemyCrewOnShip = owner == Ownership.Owner.Enemy && c.CurrentlyOnShip != null && c.CurrentlyOnShip.Ownership.GetOwner() != owner;

		ModuleStatusVisualizers.VisualizeByActivating(wounded, !c.HasFullHealth);
		ModuleStatusVisualizers.VisualizeByActivating(unhappy, c.Hungry);
		ModuleStatusVisualizers.VisualizeByActivating(enemy, enemyCrewOnShip);
		ModuleStatusVisualizers.VisualizeByActivating(hasUnusedSkillPoints, c.unusedSkillPoints > 0);

		var waking = c.WakingUp;
		ModuleStatusVisualizers.VisualizeByActivating(defreezeGroup, waking);
		if (waking)
		{
			// Only the width follows WakingUpProgress; the height is kept from the current size.
			defreezeProgress.size = new Vector2(c.WakingUpProgress, defreezeProgress.size.y);
		}

		var bs = c.BubbleState;

		// Sprite lookup and timer reset happen only on a change; a state that stays the same keeps
		// its sprite and lets the timer run out.
		if (prevBubbleState != bs)
		{
			var target = c.TargetGo;
			var sm = target != null ? target.GetComponent<ShipModule>() : null;
			// With no target, or a target without a ShipModule, Type.None is passed, which matches
			// an override entry set to None, otherwise the default.
			var mt = sm != null ? sm.type : ShipModule.Type.None;
			var spr = speechBubbleContents.EnumToSprite(bs, mt);

			foreach (var r in speechBubbleRenderers)
			{
				r.sprite = spr;
			}

			bubbleTimer = 0;
			prevBubbleState = bs;
		}

		// Example: with speechBubbleTime 1, a state set at timer 0 shows while bubbleTimer is at
		// most 1, then hides even though the state persists until it changes again.
		bool shouldShow = bs != BubbleState.None && bubbleTimer <= speechBubbleTime;

		if (speechBubble.activeSelf != shouldShow)
		{
			speechBubble.SetActive(shouldShow);
		}

		var nav = UI.CrewPanel.Instance;

		// Without a CrewPanel instance the preview keeps its last active state and position.
		if (nav != null)
		{
			Vector2 pos;
			var show = nav.GetShouldShowCrewMovePreview(out pos, Crewmember);

			if (show)
			{
				// Position is written only while the preview is shown.
				movePresetPreviewPos.position = pos;
			}

			if (movePresetPreview.activeSelf != show)
			{
				movePresetPreview.SetActive(show);
			}
		}

		// Incremented after the visibility check, so the first frame after a change always shows
		// the bubble at timer 0.
		bubbleTimer += Time.deltaTime;
	}
}

}
