// Stand-in for PolyNav (2D navigation asset): PolyNav2D, the navigation area, given by a 2D collider on its GameObject.
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
	/// <summary>
	/// The navigation area agents use: the last one enabled.
	/// </summary>
	public static PolyNav2D current;

	/// <summary>
	/// How far agents keep from obstacles.
	/// </summary>
	public float inflateRadius = 0.1f;

	void OnEnable()
	{
		current = this;
	}

	void OnDisable()
	{
		if (current == this)
			current = null;
	}

	/// <summary>
	/// Inside the collider on this GameObject; without one every point is valid.
	/// </summary>
	public bool PointIsValid(Vector2 point)
	{
		var area = GetComponent<Collider2D>();
		return area == null || area.OverlapPoint(point);
	}
}
