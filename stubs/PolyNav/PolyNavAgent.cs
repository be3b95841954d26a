// Stand-in for PolyNav (2D navigation asset): PolyNavAgent, which walks its GameObject straight to its goal.
using System;
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
	public float maxSpeed = 3.5f;
	public float mass = 20f;
	public float stoppingDistance = 0.1f;
	public float rotateSpeed = 350f;

	/// <summary>
	/// Raised when a destination is asked for that lies outside the navigation area.
	/// </summary>
	public event Action OnDestinationInvalid;

	Action<bool> reachedCallback;

	/// <summary>
	/// The goal being walked to, or the last one.
	/// </summary>
	public Vector2 PrimeGoal { get; set; }

	/// <summary>
	/// True while walking to the goal; false once arrived or stopped.
	/// </summary>
	public bool HasPath { get; private set; }

	public Vector2 Position { get { return transform.position; } }

	public PolyNav2D PolyNav { get { return PolyNav2D.current; } }

	void Awake()
	{
		PrimeGoal = Position;
	}

	/// <summary>
	/// Walks to the goal; the callback gets false at once for a goal outside the navigation area,
	/// or true on arrival (at once when already within stoppingDistance).
	/// </summary>
	public bool SetDestination(Vector2 goal, Action<bool> callback = null)
	{
		PrimeGoal = goal;
		reachedCallback = callback;
		var nav = PolyNav;
		if (nav != null && !nav.PointIsValid(goal))
		{
			HasPath = false;
			reachedCallback = null;
			if (OnDestinationInvalid != null)
				OnDestinationInvalid();
			if (callback != null)
				callback(false);
			return false;
		}
		HasPath = true;
		if (Vector2.Distance(Position, goal) <= stoppingDistance)
			Arrive();
		return true;
	}

	public void Stop()
	{
		HasPath = false;
		reachedCallback = null;
	}

	/// <summary>
	/// Moves maxSpeed units a second toward the goal and stops stoppingDistance short of it.
	/// </summary>
	void Update()
	{
		if (!HasPath)
			return;
		Vector2 pos = Position;
		float left = Vector2.Distance(pos, PrimeGoal) - stoppingDistance;
		float step = Mathf.Min(maxSpeed * Time.deltaTime, Mathf.Max(left, 0f));
		Vector2 next = Vector2.MoveTowards(pos, PrimeGoal, step);
		transform.position = new Vector3(next.x, next.y, transform.position.z);
		if (left - step <= 1e-4f)
			Arrive();
	}

	void Arrive()
	{
		HasPath = false;
		var callback = reachedCallback;
		reachedCallback = null;
		if (callback != null)
			callback(true);
	}
}
