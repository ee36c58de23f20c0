// Stand-in for the Unity engine: UnityEngine.AI (NavMesh, NavMeshAgent, NavMeshPath, NavMeshHit, OffMeshLinkData) and the Unity.AI.Navigation package's NavMeshLink; plain: the walkable surface is the top of the solid colliders on the default layer (the stage's floor), a path is the straight line between two points on it, and an agent walks that line toward its destination at its speed each frame. There are no off-mesh links.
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
    }

    /// <summary>The walkable surface: the top of the solid colliders on the default layer, found by a ray straight down.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>How far above or below the surface a point still counts as on it (an agent's step).</summary>
        internal const float Reach = 1f;

        private const int WalkableLayers = 1 << 0;

        // The engine's built-in areas; a project's own areas come from its settings, which are not here.
        private static readonly string[] BuiltInAreas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName)
        {
            return Array.IndexOf(BuiltInAreas, areaName);
        }

        /// <summary>The surface point straight above or below the source, when it lies within maxDistance of it.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            if (!Physics.Raycast(sourcePosition + Vector3.up * maxDistance, Vector3.down, out RaycastHit ground, maxDistance * 2f, WalkableLayers, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            hit = new NavMeshHit { position = ground.point, distance = Mathf.Abs(ground.point.y - sourcePosition.y), hit = true };
            return true;
        }

        /// <summary>The straight line between the two points put on the surface; false when either is off it.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            bool found = SamplePosition(sourcePosition, out NavMeshHit from, Reach, areaMask) & SamplePosition(targetPosition, out NavMeshHit to, Reach, areaMask);
            path.corners = found ? new[] { from.position, to.position } : new Vector3[0];
            path.status = found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return found;
        }
    }

    /// <summary>
    /// Walks its object over the surface: each frame, while it has a destination and is not stopped, it
    /// moves straight toward it at its speed and halts at the stopping distance; without one, a velocity
    /// that was set moves it for that frame. It stands on the surface raised by its base offset.
    /// </summary>
    public class NavMeshAgent : Behaviour, ITimeDriven
    {
        private Vector3 m_destination;
        private bool hasPath;

        public NavMeshAgent()
        {
            TimeDriven.Add(this);
        }

        public Vector3 destination
        {
            get => m_destination;
            set => SetDestination(value);
        }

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

        /// <summary>Where the agent stands: its position lowered by the base offset.</summary>
        private Vector3 Feet => transform.position - Vector3.up * baseOffset;

        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(Feet, out _, NavMesh.Reach, areaMask);

        /// <summary>There are no off-mesh links to cross.</summary>
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public Object navMeshOwner => null;

        /// <summary>Heads for the surface point at the target; false (keeping the old destination) when the target is off the surface.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!NavMesh.SamplePosition(target, out NavMeshHit hit, NavMesh.Reach, areaMask))
            {
                return false;
            }
            m_destination = hit.position;
            hasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(Feet, targetPosition, areaMask, path);
        }

        public void ResetPath()
        {
            hasPath = false;
        }

        /// <summary>Moves the object there; false when the position is off the surface.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return Stand();
        }

        public void Move(Vector3 offset)
        {
            transform.position += offset;
            Stand();
        }

        public void CompleteOffMeshLink()
        {
        }

        bool ITimeDriven.AdvanceToNow()
        {
            if (!isActiveAndEnabled)
            {
                return true;
            }
            Vector3 position = transform.position + velocity * Time.deltaTime;
            if (isStopped)
            {
                position = transform.position;
                velocity = Vector3.zero;
            }
            else if (hasPath)
            {
                Vector3 toGo = m_destination - Feet;
                toGo.y = 0f;
                float distance = toGo.magnitude;
                velocity = distance > stoppingDistance ? toGo / distance * speed : Vector3.zero;
                // The last stride ends on the destination itself.
                position = distance <= stoppingDistance ? transform.position
                    : distance <= speed * Time.deltaTime ? new Vector3(m_destination.x, transform.position.y, m_destination.z)
                    : transform.position + velocity * Time.deltaTime;
            }
            else
            {
                // Nothing steers it on: a velocity that was set moves it for this frame only.
                velocity = Vector3.zero;
            }
            transform.position = position;
            Stand();
            return true;
        }

        /// <summary>Puts the agent on the surface under it, raised by its base offset; false when there is none.</summary>
        private bool Stand()
        {
            if (!NavMesh.SamplePosition(Feet, out NavMeshHit ground, NavMesh.Reach, areaMask))
            {
                return false;
            }
            transform.position = new Vector3(transform.position.x, ground.position.y + baseOffset, transform.position.z);
            return true;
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
