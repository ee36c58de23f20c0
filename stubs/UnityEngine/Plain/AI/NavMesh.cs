// Stand-in for the Unity engine: UnityEngine.AI (NavMesh, NavMeshAgent, NavMeshPath, NavMeshHit, OffMeshLinkData) and the Unity.AI.Navigation package's NavMeshLink; plain: there is no navigation mesh, so queries find nothing and agents keep what is set.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2,
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
        LowQualityObstacleAvoidance = 1,
        MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3,
        HighQualityObstacleAvoidance = 4,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public struct OffMeshLinkData
    {
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
        public bool valid { get; internal set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public void ClearCorners()
        {
            corners = new Vector3[0];
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    /// <summary>No navigation mesh is loaded: positions sample to nothing and no path can be found.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The engine's built-in areas; a project's own areas come from its settings, which are not here.
        private static readonly string[] BuiltInAreas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName)
        {
            return Array.IndexOf(BuiltInAreas, areaName);
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            return false;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public float radius { get; set; } = 0.5f;
        public float baseOffset { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool updateRotation { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public int avoidancePriority { get; set; } = 50;
        public NavMeshPath path { get; set; } = new NavMeshPath();

        /// <summary>There is no navigation mesh to stand on or links to cross.</summary>
        public bool isOnNavMesh => false;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public Object navMeshOwner => null;

        /// <summary>Keeps the destination; false, since no path to it can be found.</summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return false;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
        }

        public void ResetPath()
        {
            path = new NavMeshPath();
        }

        /// <summary>Moves the object there; false, as the position is on no navigation mesh.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return false;
        }

        public void Move(Vector3 offset)
        {
            transform.position += offset;
        }

        public void CompleteOffMeshLink()
        {
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshLink : UnityEngine.MonoBehaviour
    {
        /// <summary>Below zero the area's own cost is used.</summary>
        public float costModifier { get; set; } = -1f;
    }
}
