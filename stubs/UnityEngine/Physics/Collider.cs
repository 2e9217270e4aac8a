// Stand-in for the engine's colliders, rigid bodies and cast results: shapes on objects that the
// physics casts test against (a mesh collider counts as its mesh's bounding box); bodies are not
// simulated, they keep what is set on them.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>Distance from a world point to the shape (0 inside it), with the shape's closest point.</summary>
        internal virtual float Distance(Vector3 lPoint, out Vector3 lClosest)
        {
            lClosest = transform.position;
            return Vector3.Distance(lPoint, lClosest);
        }

        /// <summary>The same for a box given in this object's local space.</summary>
        internal float BoxDistance(Vector3 lCenter, Vector3 lSize, Vector3 lPoint, out Vector3 lClosest)
        {
            Quaternion lRotation = transform.rotation;
            Vector3 lWorldCenter = transform.TransformPoint(lCenter);
            Vector3 lScale = transform.lossyScale;
            Vector3 lHalf = new Vector3(Mathf.Abs(lSize.x * lScale.x), Mathf.Abs(lSize.y * lScale.y), Mathf.Abs(lSize.z * lScale.z)) * 0.5f;
            Vector3 lLocal = Quaternion.Inverse(lRotation) * (lPoint - lWorldCenter);
            Vector3 lClamped = new Vector3(Mathf.Clamp(lLocal.x, -lHalf.x, lHalf.x), Mathf.Clamp(lLocal.y, -lHalf.y, lHalf.y), Mathf.Clamp(lLocal.z, -lHalf.z, lHalf.z));
            lClosest = lWorldCenter + lRotation * lClamped;
            return (lLocal - lClamped).magnitude;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Distance(Vector3 lPoint, out Vector3 lClosest)
        {
            return BoxDistance(center, size, lPoint, out lClosest);
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override float Distance(Vector3 lPoint, out Vector3 lClosest)
        {
            Vector3 lScale = transform.lossyScale;
            float lRadius = radius * Mathf.Max(Mathf.Abs(lScale.x), Mathf.Max(Mathf.Abs(lScale.y), Mathf.Abs(lScale.z)));
            Vector3 lCenter = transform.TransformPoint(center);
            Vector3 lOffset = lPoint - lCenter;
            float lDistance = lOffset.magnitude;
            if (lDistance <= lRadius)
            {
                lClosest = lPoint;
                return 0f;
            }
            lClosest = lCenter + lOffset * (lRadius / lDistance);
            return lDistance - lRadius;
        }
    }

    /// <summary>Tested as the bounding box of the mesh of the object's MeshFilter.</summary>
    public sealed class MeshCollider : Collider
    {
        internal override float Distance(Vector3 lPoint, out Vector3 lClosest)
        {
            MeshFilter lFilter = GetComponent<MeshFilter>();
            if (lFilter == null || IsNull(lFilter.sharedMesh))
            {
                lClosest = lPoint;
                return float.PositiveInfinity;
            }
            Bounds lBounds = lFilter.sharedMesh.bounds;
            return BoxDistance(lBounds.center, lBounds.size, lPoint, out lClosest);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public class Collision
    {
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }

        /// <summary>A force applied over one physics step to a body of unit mass.</summary>
        public void AddForce(Vector2 force)
        {
            if (!isKinematic)
            {
                velocity = velocity + Time.fixedDeltaTime * force;
            }
        }
    }
}
