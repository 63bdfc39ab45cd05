// Stand-in for the Unity engine: colliders (circle and box in world space) and Physics2D.OverlapPoint.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Behaviour { }

    public abstract class Collider2D : Behaviour
    {
        public bool OverlapPoint(Vector2 point) => Contains(point);
        internal abstract bool Contains(Vector2 point);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>
        /// Unity shifts the circle by the collider's offset. This stub has no offset, so the circle
        /// is always centred on the transform.
        /// </summary>
        internal override bool Contains(Vector2 point)
        {
            Vector3 scale = transform.lossyScale;
            return Vector2.Distance(point, transform.position) <= radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override bool Contains(Vector2 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * ((Vector3)point - transform.position);
            Vector3 scale = transform.lossyScale;
            return Mathf.Abs(local.x) <= size.x * Mathf.Abs(scale.x) / 2f && Mathf.Abs(local.y) <= size.y * Mathf.Abs(scale.y) / 2f;
        }
    }

    public static class Physics2D
    {
        /// <summary>The first enabled collider on an active object that contains the point.</summary>
        public static Collider2D OverlapPoint(Vector2 point) =>
            Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.enabled && c.Contains(point));
    }
}
