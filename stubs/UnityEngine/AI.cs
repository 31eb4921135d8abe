// Stand-in for Unity's navigation: an agent that walks straight to its destination on a flat navmesh at y = 0.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position, normal;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        /// <summary>
        /// Always reports a hit directly above or below the source, ignoring maxDistance and
        /// areaMask, whereas Unity's returns false when no navmesh point lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z), normal = Vector3.up, distance = System.Math.Abs(sourcePosition.y), hit = true };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, acceleration = 8, angularSpeed = 120, stoppingDistance;
        public bool autoBraking = true, updatePosition = true, updateRotation = true;
        Vector3 _destination;
        bool _hasPath, _stopped;
        public Vector3 velocity { get; private set; }
        public Vector3 nextPosition { get => transform.position; set { if (Active) transform.position = Flat(value); } }
        bool Active => enabled && gameObject.activeInHierarchy;
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        public bool SetDestination(Vector3 target)
        {
            if (!Active) return false;
            _destination = Flat(target);
            _hasPath = true;
            return true;
        }
        public void Stop() { if (Active) _stopped = true; }
        public void Resume() { if (Active) _stopped = false; }
        public void Move(Vector3 offset) { if (Active) transform.position = Flat(transform.position + offset); }

        internal override void EngineUpdate()
        {
            float dt = Time.deltaTime;
            Vector3 to = Flat(_destination - transform.position);
            // A moving agent travels at full speed from its first frame, whereas Unity's agent
            // speeds up at its acceleration.
            float d = to.magnitude, len = _hasPath && !_stopped && d > stoppingDistance ? System.Math.Min(speed * dt, d - stoppingDistance) : 0;
            Vector3 step = len > 0 ? to * (len / d) : Vector3.zero;
            // Without a step the agent brakes at its acceleration, as Unity's does
            velocity = step != Vector3.zero ? step / dt : Vector3.MoveTowards(velocity, Vector3.zero, acceleration * dt);
            if (step == Vector3.zero || !updatePosition) return;
            transform.position = Flat(transform.position + step);
            if (updateRotation) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(step), angularSpeed * dt);
        }
    }
}
