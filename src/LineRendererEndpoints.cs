/*
 * Keeps a two-point LineRenderer stretched between two GameObjects, and shows the renderer only
 * while this component is enabled.
 */
using UnityEngine;

namespace SOLRETOR {

[RequireComponent(typeof(LineRenderer))]
public class LineRendererEndpoints : MonoBehaviour
{
	public GameObject start;
	public GameObject end;

	private LineRenderer lineRenderer;
	private Vector3[] points;

	/// <summary>
	/// The renderer and point buffer are set up here, so Update does nothing before the first
	/// enable.
	/// </summary>
	private void OnEnable()
	{
		lineRenderer = GetComponent<LineRenderer> ();
		points = new Vector3[2];
		lineRenderer.enabled = true;
	}

	private void OnDisable()
	{
		lineRenderer.enabled = false;
	}

	/// <summary>
	/// While either endpoint is unassigned the previous positions stay.
	/// </summary>
	public virtual void Update()
	{
		if(start != null && end != null && lineRenderer != null && points != null) {
			points[0] = start.transform.position;
			points[1] = end.transform.position;
			lineRenderer.SetPositions (points);
		}
	}

}
}
