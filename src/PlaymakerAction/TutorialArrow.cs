/*
 * Places a tutorial arrow over the scene object whose TutorialArrowTag carries the requested tag.
 * OnEnter looks up the tag and creates the arrow, OnUpdate moves and rotates it onto the tag every
 * frame, and OnExit removes it. If the tag is missing on entry, or its object is later destroyed,
 * the action sends arrowTagNotFound and finishes.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
	[ActionCategory ("POI")]
	[Tooltip ("Makes an arrow point to UI element. See TutorialArrowTag component")]
	public class TutorialArrow: FsmStateAction {
		public FsmString text;
		[Tooltip("All TutorialArrowTag components in scene are looked through. The first with this tag will determine arrow position")]
		public FsmString arrowTag;
		public FsmEvent arrowTagNotFound;
	
	private TutorialArrowTag tutorialArrowTag;
	private TutorialArrowUI tutorialArrow;
	
	public override void OnEnter()
	{
		tutorialArrowTag=FindFromScene (arrowTag.Value);
		if (tutorialArrowTag==null) {
			Fsm.Event (arrowTagNotFound);
			Finish ();
			return;
		}
		
		// The arrow starts inactive and is shown only once UpdatePosAndRot has placed it on the
		// tag, and its text container is hidden when the text is empty.
		tutorialArrow=CreateIfNeeded.Do (UISkin.Instance.tutorialArrowPrefab);
		tutorialArrow.textContainer.SetActive (!string.IsNullOrEmpty (text.Value));
		tutorialArrow.text.text=text.Value;
		(tutorialArrow.gameObject).SetActive (false);
	}
	
	public override void OnExit ()
	{
		DestroyIfPresent.Do (UISkin.Instance.tutorialArrowPrefab);
	}
	
	public override void OnUpdate ()
	{
		if (tutorialArrowTag==null) {
			Fsm.Event (arrowTagNotFound);
			Finish ();
		} else {
			UpdatePosAndRot ();
		}
	}

	private void UpdatePosAndRot()
	{
		if (tutorialArrow!=null) {
			if (!tutorialArrow.gameObject.activeSelf) {
				tutorialArrow.gameObject.SetActive (true);
			}
			tutorialArrow.transform.position=tutorialArrowTag.transform.position;
			tutorialArrow.transform.rotation=Quaternion.Euler (0,0,(float)tutorialArrowTag.orientation);
			// Resetting the text container to identity keeps the label upright whatever rotation
			// the arrow takes.
			tutorialArrow.textContainer.transform.rotation=Quaternion.identity;
		}
	}
	
	private static TutorialArrowTag FindFromScene(string arrowTag)
	{
		GameObject[] arr = GameObject.FindGameObjectsWithTag ("Tutorial arrow tag");
		foreach (var arrowObj in arr) {
			var tag=arrowObj.GetComponent<TutorialArrowTag>();
			// The first match in the array returned by FindGameObjectsWithTag wins.
			if (tag.arrowTag==arrowTag) {
				return tag;
			}
		}
		return null;
	}
}
}
