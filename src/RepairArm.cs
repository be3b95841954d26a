/*
 * Fires the arm's animation trigger and, when an IntviewCamera instance exists, moves that camera
 * to this arm's configured zoom and position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
	public class RepairArm : MonoBehaviourExtended
	{
		public string animTriggerName = "play";
		public float intviewCameraZoom = 20;
		public Vector2 intviewCameraPos = new Vector2(3, 0);

		private Animator Animator
		{
			get
			{
				return this.GetCachedComponent<Animator>();
			}
		}

		public void StartAnimation()
		{
			Animator.SetTrigger(animTriggerName);

			var intview = IntviewCamera.Instance;
			if (intview != null) {
				intview.SetTargetZoom(intviewCameraZoom, false);
				// Casting the Vector2 to Vector3 sets z to 0.
				intview.SetTargetPosition((Vector3)intviewCameraPos, false);
			}
		}
	}
}
