/*
 * On a UI click, pans and zooms the internal-view camera to a chosen target. If that camera has no
 * instance yet, the player panel's internal view is opened first and the pan is retried one frame
 * later from a coroutine. Targets are the player's flagship, framed by its collider height, or the
 * first visible enemy projectile, which is only centred.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR
{
	public class OnClickOpenIntview : MonoBehaviourExtended, IPointerClickHandler
	{
		public enum PanAndZoomTo
		{
			None,
			PlayerShip,
			FirstProjectileThatPointDefCanSee,
		}

		public PanAndZoomTo panAndZoomTo;
		public bool         noSmoothing;

		public virtual void OnPointerClick(PointerEventData eventData)
		{		
			if(IntviewCamera.Instance != null)
			{
				PanAndZoom(obj: this.panAndZoomTo);
			}
			else
			{
				UI.PlayerPanel playerPanel = UI.PlayerPanel.Instance;
				if(playerPanel == null) return;
				playerPanel.OpenInternalView();
				StartCoroutine(this.PanAndZoomOnNextFrame());
			}
		}

		/// <summary>
		/// The single yield defers the pan by one frame. If the camera still has no instance then,
		/// PanAndZoom returns without moving.
		/// </summary>
		IEnumerator PanAndZoomOnNextFrame()
		{
			yield return 0;
			PanAndZoom(panAndZoomTo);
		}

		void PanAndZoom(PanAndZoomTo obj)
		{
			IntviewCamera intviewCamera = IntviewCamera.Instance;
			if(intviewCamera == null) return;

			switch(panAndZoomTo)
			{
				case PanAndZoomTo.PlayerShip:
				{
					var ship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
					if(ship != null)
					{
						intviewCamera.SetTargetZoom(ship.Collider2D.bounds.size.y, noSmoothing);
						intviewCamera.SetTargetPosition(ship.transform.position, noSmoothing);
					}
					break;
				}
				case PanAndZoomTo.FirstProjectileThatPointDefCanSee:
				{
					// find projectile that point defense can see
					foreach(var projectile in Projectile.AllInScene)
					{
						if(projectile != null && projectile.PointDefCanSeeThis)
						{
							if(projectile.Ownership != null && projectile.Ownership.GetOwner() == Ownership.Owner.Enemy)
							{
								intviewCamera.SetTargetPosition(projectile.transform.position, noSmoothing);
								// This break only leaves the foreach, so the camera centres on the
								// first match and zoom is not changed.
								break;
							}
						}
					}
					break;
				}
			}
		}
	}
}
