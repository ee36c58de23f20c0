/*
 * Turns this object's children, in sibling order, into a waypoint list and registers the path with
 * the scene register when asked. PlayerAI reads the first, last and following waypoints, and
 * treats the object being active in the hierarchy as its chunk being loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Reptile;

public class PlayerAIPath : MonoBehaviour
{
	public PlayerAIPath nextPath;

	internal List<PlayerAIWaypoint> waypoints = new List<PlayerAIWaypoint>();

	internal PlayerAIWaypoint firstWaypoint;

	internal PlayerAIWaypoint lastWaypoint;

	public int pathID = -1;

	public int nextPathID = -1;

	public void Awake()
	{
		foreach (Transform item in base.transform)
		{
			// Each child is expected to carry a PlayerAIWaypoint; with no children at all, reading
			// waypoints[0] throws.
			waypoints.Add(item.GetComponent<PlayerAIWaypoint>());
		}
		firstWaypoint = waypoints[0];
		lastWaypoint = waypoints[waypoints.Count - 1];
		SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
	}

	public PlayerAIWaypoint GetNextWaypoint(PlayerAIWaypoint curWaypoint)
	{
		// For the last waypoint the index runs past the end of the list, and a waypoint not in the
		// list (IndexOf returns -1) yields the first.
		return waypoints[waypoints.IndexOf(curWaypoint) + 1];
	}

	public bool ChunkIsActive()
	{
		return base.gameObject.activeInHierarchy;
	}

	protected void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
	{
		sceneObjectsRegister.RegisterPath(this);
	}

	public void OnDestroy()
	{
		SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
	}
}
